/// <summary>
/// Where a hit came from. Unknown is the default.
/// </summary>
public enum DamageSourceKind
{
    Unknown,
    EnemyAbility,
    Status
}
