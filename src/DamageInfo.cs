/*
 * Bundles one hit's amount, damage type and source kind with two flags for armor and traits. The
 * constructor copies each argument into its field, and Serializable lets Unity store it.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageInfo
{
    public int amount;
    public DamageType damageType;
    public DamageSourceKind sourceKind;

    [Tooltip("Применять ли броню к этому урону")]
    public bool affectedByArmor;

    [Tooltip("Применять ли уязвимости/стойкости")]
    public bool affectedByTraits;

    public DamageInfo(int amount, DamageType damageType, DamageSourceKind sourceKind, bool affectedByArmor, bool affectedByTraits)
    {
        this.amount = amount;
        this.damageType = damageType;
        this.sourceKind = sourceKind;
        this.affectedByArmor = affectedByArmor;
        this.affectedByTraits = affectedByTraits;
    }
}
