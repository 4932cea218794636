/*
 * Rewards a win over an enemy whose reward tier bonus from the context is positive. It pays that
 * tier value as gold and, by default, the same amount as cultist points.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "Visitor Requests/Enemy Level Scaled Reward",
    fileName = "EnemyLevelScaledRewardRequest"
)]
public class EnemyLevelScaledRewardRequest : VisitorRequest
{
    public bool useSameValueForCultistPoints = true;
    public int overrideCultistPoints = 0;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        // A loss or a missing context fails before the tier is read.
        if (context == null || !context.playerWon)
            return Failure(false, "No strong victory shown");

        int tierBonus = context.GetEnemyRewardTierBonus();
        if (tierBonus <= 0)
            return Failure(false, "Creature was too weak");

        // When useSameValueForCultistPoints is false, overrideCultistPoints is paid instead,
        // including its default of 0.
        int cultPoints = useSameValueForCultistPoints ? tierBonus : overrideCultistPoints;

        return Success(
            tierBonus,
            cultPoints,
            $"Strong creature: +{tierBonus}",
            $"Cult points: +{cultPoints}"
        );
    }
}
