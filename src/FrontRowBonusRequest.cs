/*
 * Pays a fixed gold and cultist-point reward when the visitor's seat slot is marked as front row,
 * and fails otherwise.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "Visitor Requests/Front Row Bonus",
    fileName = "FrontRowBonusRequest"
)]
public class FrontRowBonusRequest : VisitorRequest
{
    public float successBonus = 1f;
    public int cultistPoints = 1;
    public bool zeroRewardOnFailure = false;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        // A null context or seat slot fails the same way as a back-row seat, and both pass
        // zeroRewardOnFailure to Failure.
        if (context == null || context.seatSlot == null)
            return Failure(zeroRewardOnFailure, "No seating context");

        if (context.seatSlot.isFrontRow)
        {
            return Success(
                successBonus,
                cultistPoints,
                $"Front row: +{successBonus:0.##}",
                $"Cult points: +{cultistPoints}"
            );
        }

        return Failure(zeroRewardOnFailure, "Not seated in front row");
    }
}
