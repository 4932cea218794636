/*
 * Pays successBonus and cultistPoints, with a single display line, when the battle report's event
 * list contains the exact battle_noise event.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "Visitor Requests/Noisy Battle Bonus",
    fileName = "NoisyBattleBonusRequest"
)]
public class NoisyBattleBonusRequest : VisitorRequest
{
    public float successBonus = 2f;
    public int cultistPoints = 0;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.battleReport == null)
            return Failure(false, "No battle context");

        // A null event list counts as a quiet battle and fails instead of throwing.
        if (context.battleReport.events != null && context.battleReport.events.Contains("battle_noise"))
        {
            return Success(successBonus, cultistPoints, $"Noisy battle: +{successBonus:0.##}");
        }

        return Failure(false, "Battle was too quiet");
    }
}
