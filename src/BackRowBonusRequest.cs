/*
 * Grants a fixed bonus when the context reports a back-row seat. A null context counts as not back
 * row, and that failure zeroes the reward by default.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = "BackRowBonusRequest",
    menuName = "Visitor Requests/Back Row Bonus"
)]
public class BackRowBonusRequest : VisitorRequest
{
    public float successBonus = 2f;

    public bool zeroRewardOnFailure = true;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context != null && context.IsBackRow)
        {
            return Success(
                bonus: successBonus,
                cultistPoints: 0,
                lines: new string[]
                {
                    $"Back row: +{successBonus:0.##}"
                }
            );
        }

        return Failure(
            zeroOutReward: zeroRewardOnFailure,
            lines: new string[]
            {
                "Not seated in back row"
            }
        );
    }
}
