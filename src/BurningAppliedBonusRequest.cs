/*
 * Rewards a visitor when the battle report's event list contains the configured burn tag. A match
 * returns successBonus gold and cultistPoints as a success with two display lines, and no match
 * returns a failure.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "Visitor Requests/Burning Applied Bonus",
    fileName = "BurningAppliedBonusRequest"
)]
public class BurningAppliedBonusRequest : VisitorRequest
{
    [Header("Reward")]
    public float successBonus = 2f;
    public int cultistPoints = 2;

    [Header("Accepted event tag")]
    public string burnEventTag = "status_burn_applied";

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.battleReport == null || context.battleReport.events == null)
            return Failure(false, "No battle context");

        // Events are scanned in order and the method returns on the first exact, case-sensitive
        // match, so repeated burn events still pay only once. Blank entries are skipped.
        for (int i = 0; i < context.battleReport.events.Count; i++)
        {
            string ev = context.battleReport.events[i];
            if (string.IsNullOrWhiteSpace(ev))
                continue;

            if (ev == burnEventTag)
            {
                return Success(
                    successBonus,
                    cultistPoints,
                    $"Burning was applied: +{successBonus:0.##}",
                    $"Cult points: +{cultistPoints}"
                );
            }
        }

        return Failure(false, "No burning was applied");
    }
}
