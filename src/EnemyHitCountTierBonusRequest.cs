/*
 * Pays gold by hit-count tiers plus optional per-hit cultist points. It builds the
 * VisitorRequestResult directly so each matched tier gets its own modifier line. Success means
 * that some gold or some points were earned.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HitCountBonusTier
{
    /// <summary>
    /// A tier applies when the enemy was hit at least minHits times.
    /// </summary>
    public int minHits = 1;
    public float bonus = 1f;
}

[CreateAssetMenu(
    menuName = "Visitor Requests/Enemy Hit Count Tier Bonus",
    fileName = "EnemyHitCountTierBonusRequest"
)]
public class EnemyHitCountTierBonusRequest : VisitorRequest
{
    [Header("Gold bonus by thresholds")]
    public List<HitCountBonusTier> tiers = new List<HitCountBonusTier>();

    [Header("Cultist points")]
    public bool giveOneCultPointPerHit = true;
    public int flatCultPointsPerHit = 1;
    public int maxCultPointsFromHits = 0;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.battleReport == null)
            return Failure(false, "No battle context");

        // Negative hit counts are clamped to zero.
        int hits = Mathf.Max(0, context.battleReport.enemyHitCount);
        float goldBonus = 0f;
        VisitorRequestResult result = new VisitorRequestResult
        {
            success = false
        };

        // Tiers stack rather than choosing the best one: with tiers at 1 and 3 hits worth 1 and 2,
        // five hits give 3 gold and two lines. Null tiers are skipped, and list order only decides
        // the order of the lines.
        for (int i = 0; i < tiers.Count; i++)
        {
            HitCountBonusTier tier = tiers[i];
            if (tier == null)
                continue;

            if (hits >= tier.minHits)
            {
                goldBonus += tier.bonus;
                result.modifierLines.Add($"Enemy hit {tier.minHits}+ times: +{tier.bonus:0.##}");
            }
        }

        int cultPoints = 0;
        if (giveOneCultPointPerHit)
        {
            // Points are hits times flatCultPointsPerHit, with a negative rate treated as 0, and
            // are capped only when maxCultPointsFromHits is positive. For example, 5 hits at 1 per
            // hit with a cap of 3 gives 3.
            cultPoints = hits * Mathf.Max(0, flatCultPointsPerHit);

            if (maxCultPointsFromHits > 0)
                cultPoints = Mathf.Min(cultPoints, maxCultPointsFromHits);
        }

        result.success = goldBonus > 0f || cultPoints > 0;
        result.bonusDelta = goldBonus;
        result.cultistPointsDelta = cultPoints;

        if (cultPoints > 0)
            result.modifierLines.Add($"Cult points from hits: +{cultPoints}");

        if (!result.success)
            result.modifierLines.Add("Enemy was not struck enough times");

        return result;
    }
}
