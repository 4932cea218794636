/*
 * Adds a flat bonus, 1 by default, when the context reports a won battle. A lost battle or a null
 * context fails with zeroOutReward set to false.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = "BattleWonFlatBonusRequest",
    menuName = "Visitor Requests/Battle Won Flat Bonus"
)]
public class BattleWonFlatBonusRequest : VisitorRequest
{
    public float bonusOnWin = 1f;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context != null && context.playerWon)
        {
            return Success(
                bonus: bonusOnWin,
                cultistPoints: 0,
                lines: new string[]
                {
                    $"Won battle: +{bonusOnWin:0.##}"
                }
            );
        }

        // Unlike the back-row request, this failure can't be configured to zero the reward.
        return Failure(
            zeroOutReward: false,
            lines: new string[]
            {
                "Did not win battle"
            }
        );
    }
}
