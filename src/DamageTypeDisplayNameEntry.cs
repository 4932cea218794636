/*
 * Serializable pair linking a DamageType to a display-name string.
 */
using UnityEngine;

[System.Serializable]
public class DamageTypeDisplayNameEntry
{
    public DamageType damageType;
    public string displayName;
}
