/*
 * Pays a gold-only bonus when the context reports the battle as quiet. A null context or a noisy
 * battle fails and passes zeroRewardOnFailure along.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "Visitor Requests/Quiet Battle Bonus",
    fileName = "QuietBattleBonusRequest"
)]
public class QuietBattleBonusRequest : VisitorRequest
{
    public float successBonus = 2f;
    public bool zeroRewardOnFailure = true;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context != null && context.WasBattleQuiet)
        {
            return Success(successBonus, 0, $"Quiet battle: +{successBonus:0.##}");
        }

        return Failure(zeroRewardOnFailure, "Battle was noisy");
    }
}
