/*
 * Serializable cultist buff entries, listed in a visitor asset's cultistBattleBuffs, that name the
 * battle stat a buff affects and carry both a flat value and a multiplier value, each defaulting
 * to 1.
 */
using System;

public enum CultistBattleBuffType
{
    PowerFlatBonus,
    PowerMultiplier,
    MaxMentalityFlatBonus,
    MaxContactPoints,
    BishopDropPoints,
    RookDropItem,
    PointsOnVingetteStart,
    PointsOnEssenceAbsorbStart,
    HalfDamageReduction,
    BonusMana,
    BonusMaxHealth,
    SpellDamageFlat,
    SpellDamageMultiplier,
    DaggerDamageFlat,
    DaggerDamageMultiplier
}

[Serializable]
public class CultistBattleBuffData
{
    public CultistBattleBuffType buffType;

    // used for flat bonuses
    public int flatValue = 1;

    // used for multipliers
    public float multiplierValue = 1f;
}
