using UnityEngine;

/// <summary>
/// Serializable so it can be edited in the inspector; pairs a damage type with its vulnerability
/// and resistance sprites.
/// </summary>
[System.Serializable]
public class DamageTypeIconEntry
{
    public DamageType damageType;
    public Sprite vulnerabilityIcon;
    public Sprite resistanceIcon;
}
