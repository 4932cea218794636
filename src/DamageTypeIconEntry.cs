/// <summary>
/// A damage type with its vulnerability and resistance sprites, for CombatUI: the same entry as a
/// recipe's.
/// </summary>
[System.Serializable]
public class DamageTypeIconEntry : RecipeDamageTypeIconEntry
{
}
