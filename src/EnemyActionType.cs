/// <summary>
/// What an enemy action does. Attack is the default (0), so an action that never sets its
/// type is a plain attack.
/// </summary>
public enum EnemyActionType
{
    Attack,
    GainArmorAndStrikeWithArmor,
    ApplyBurnWithBonusIfAlreadyBurning,
    ApplyPlayerVulnerabilityAndMultiHit,
    TripleElementStrike
}
