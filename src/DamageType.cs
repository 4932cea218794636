/// <summary>
/// Element of a hit. None is the default and means no type.
/// </summary>
public enum DamageType
{
    None,
    Physical,
    Fire,
    Lightning,
    Cold,
    Necrotic
}
