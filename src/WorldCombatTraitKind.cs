/// <summary>
/// Kind of a world combat trait token. Trait signatures write it as its integer value.
/// </summary>
public enum WorldCombatTraitKind
{
    StatusEffect,
    Vulnerability,
    Resistance
}
