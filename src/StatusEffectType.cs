/// <summary>
/// Kind of a StatusEffect; it decides how the effect's magnitude is read.
/// </summary>
public enum StatusEffectType
{
    Burn,
    Silence
}
