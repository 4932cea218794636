/*
 * Pays stacked rewards from neighbor-count tiers. It sums the gold and cultist points of every
 * tier whose threshold the occupied neighbor count reaches, and adds a display line per tier.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class NeighborBonusTier
{
    /// <summary>
    /// This threshold is compared with the context's OccupiedNeighborCount using &gt;=.
    /// </summary>
    public int minNeighbors = 1;
    public float bonus = 1f;
    public int cultistPoints = 0;
}

[CreateAssetMenu(
    menuName = "Visitor Requests/Neighbor Count Tier Bonus",
    fileName = "NeighborCountTierBonusRequest"
)]
public class NeighborCountTierBonusRequest : VisitorRequest
{
    public List<NeighborBonusTier> tiers = new List<NeighborBonusTier>();

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null)
            return Failure(false, "No seating context");

        int neighbors = context.OccupiedNeighborCount;
        float goldBonus = 0f;
        int cultPoints = 0;

        VisitorRequestResult result = new VisitorRequestResult
        {
            success = neighbors > 0
        };

        // All matching tiers add up: with tiers at 1 neighbor worth 1 gold and 2 neighbors worth 2
        // gold plus 1 point, two neighbors give 3 gold, 1 point and three lines. Null entries are
        // skipped.
        for (int i = 0; i < tiers.Count; i++)
        {
            NeighborBonusTier tier = tiers[i];
            if (tier == null)
                continue;

            if (neighbors >= tier.minNeighbors)
            {
                goldBonus += tier.bonus;
                cultPoints += tier.cultistPoints;

                result.modifierLines.Add($"Neighbors >= {tier.minNeighbors}: +{tier.bonus:0.##}");
                if (tier.cultistPoints > 0)
                    result.modifierLines.Add($"Cult points: +{tier.cultistPoints}");
            }
        }

        // Success is decided after the loop by the summed rewards alone.
        result.success = goldBonus > 0f || cultPoints > 0;
        result.bonusDelta = goldBonus;
        result.cultistPointsDelta = cultPoints;

        if (!result.success)
            result.modifierLines.Add("No neighbors");

        return result;
    }
}
