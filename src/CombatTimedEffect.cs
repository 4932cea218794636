using UnityEngine;

/// <summary>
/// A player effect kept by CombatManager under a unique id for a number of turns.
/// </summary>
public class CombatTimedEffect
{
    public string id;
    public string displayName;
    public Sprite icon;
    public int remainingTurns;
    public int magnitude;

    public CombatTimedEffect(string id, string displayName, Sprite icon, int remainingTurns, int magnitude)
    {
        this.id = id;
        this.displayName = displayName;
        this.icon = icon;
        this.remainingTurns = remainingTurns;
        this.magnitude = magnitude;
    }
}
