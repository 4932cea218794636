/// <summary>
/// Combat action a DiegeticCombatButton runs on click.
/// </summary>
public enum DiegeticCombatButtonAction
{
    EndTurn,
    Dagger
}
