/*
 * Holds one visitor's reward inputs and results; FinalizeResult turns the summed bonuses into a
 * multiplier and whole coins.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VisitorRewardResult
{
    public VisitorData visitorData;
    public SeatData seatData;

    public float baseMultiplier = 1f;
    public float seatComfortBonus;
    public float hallComfortBonus;
    public float requestBonus;
    public float requestPenalty;

    public int satisfiedRequestsCount;
    public int failedRequestsCount;

    public bool forceZeroReward;
    public int cultistPointsEarned;
    public float totalMultiplier;
    public int coins;

    public List<string> modifierLines = new List<string>();
    public List<VisitorRewardDrop> extraDrops = new List<VisitorRewardDrop>();

    public string speechLine;

    public void FinalizeResult()
    {
        if (forceZeroReward)
        {
            totalMultiplier = 0f;
            coins = 0;
            return;
        }

        // For example base 1, seat 0.5, hall 0.3, bonus 1.0 and penalty 0.4 give 2.4; a negative
        // sum is clamped to 0.
        totalMultiplier = baseMultiplier + seatComfortBonus + hallComfortBonus + requestBonus - requestPenalty;
        if (totalMultiplier < 0f)
            totalMultiplier = 0f;

        // Rounded down, so 2.4 pays 2 coins and anything under 1 pays none.
        coins = Mathf.FloorToInt(totalMultiplier);
    }
}
