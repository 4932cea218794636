/*
 * Bundles the visitor, seat and battle outcome used to evaluate a request, with helpers that read
 * the seating manager and the battle report. Each helper returns a neutral value (0, false or
 * Common) when its source is missing.
 */
using System;
using System.Linq;
using UnityEngine;

public class VisitorRequestContext
{
    public VisitorData visitor;
    public SeatData seatData;
    public SeatSlot seatSlot;
    public int seatIndex;
    public SeatingManager seatingManager;

    public bool playerWon;
    public CombatBattleReport battleReport;

    public int OccupiedNeighborCount
    {
        get
        {
            if (seatingManager == null)
            {
                return 0;
            }

            return seatingManager.CountOccupiedNeighbors(seatSlot);
        }
    }

    public bool IsBackRow
    {
        get
        {
            return seatingManager != null && seatSlot != null && seatingManager.IsBackRowSlot(seatSlot);
        }
    }

    /// <summary>
    /// False with no report; otherwise true unless the events list contains the exact
    /// "battle_noise" entry.
    /// </summary>
    public bool WasBattleQuiet
    {
        get { return battleReport != null && !battleReport.events.Contains("battle_noise"); }
    }

    /// <summary>
    /// Returns 0 on a loss. A "boss" tag in any letter case gives 8; otherwise enemy levels 1, 2
    /// and 3 map to 1, 2 and 4, and any other level gives 0.
    /// </summary>
    public int GetEnemyRewardTierBonus()
    {
        if (battleReport == null || !playerWon)
        {
            return 0;
        }

        if (battleReport.enemyTags != null && battleReport.enemyTags.Any(t => !string.IsNullOrWhiteSpace(t) && t.Equals("boss", StringComparison.OrdinalIgnoreCase)))
        {
            return 8;
        }

        switch (battleReport.enemyLevel)
        {
            case 1: return 1;
            case 2: return 2;
            case 3: return 4;
            default: return 0;
        }
    }

    public CardRarity GetHighestPlayedCardRarity()
    {
        if (battleReport == null || battleReport.events == null)
        {
            return CardRarity.Common;
        }

        CardRarity highest = CardRarity.Common;
        for (int i = 0; i < battleReport.events.Count; i++)
        {
            string evt = battleReport.events[i];
            // Only entries of the form card_rarity:<name> count. The name is parsed
            // case-insensitively, unparseable names are ignored, and the greatest enum value wins.
            if (string.IsNullOrWhiteSpace(evt) || !evt.StartsWith("card_rarity:"))
            {
                continue;
            }

            string raw = evt.Substring("card_rarity:".Length);
            if (Enum.TryParse(raw, true, out CardRarity rarity))
            {
                if (rarity > highest)
                {
                    highest = rarity;
                }
            }
        }

        return highest;
    }
}
