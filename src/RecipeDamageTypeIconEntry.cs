/*
 * A serializable pairing of a damage type with its vulnerability and resistance sprites.
 */
using System;
using UnityEngine;

[Serializable]
public class RecipeDamageTypeIconEntry
{
    public DamageType damageType;
    public Sprite vulnerabilityIcon;
    public Sprite resistanceIcon;
}
