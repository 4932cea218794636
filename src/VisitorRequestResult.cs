/*
 * Outcome data for a request: reward and penalty deltas, a zero-reward flag, cultist points,
 * success, text lines and extra prefab drops.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VisitorRewardDrop
{
    public GameObject prefab;
    public int count = 1;
}

public class VisitorRequestResult
{
    public float bonusDelta;
    public float penaltyDelta;

    public bool forceZeroReward;
    public int cultistPointsDelta;
    public bool success = true;

    public List<string> modifierLines = new List<string>();
    public List<VisitorRewardDrop> extraDrops = new List<VisitorRewardDrop>();
}
