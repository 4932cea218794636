using UnityEngine;

/// <summary>
/// Holds the display's bars, trait rows, buttons and tooltip. Any of them may be left unassigned
/// and is then skipped.
/// </summary>
public class DiegeticCombatUIRoot : MonoBehaviour
{
    [Header("Bars")]
    public DiegeticCrystalBar playerHealthBar;
    public DiegeticCrystalBar playerManaBar;
    public DiegeticCrystalBar playerArmorBar;
    public DiegeticCrystalBar playerDaggerBar;

    public DiegeticCrystalBar enemyHealthBar;
    public DiegeticCrystalBar enemyArmorBar;
    
    [Header("Trait rows")]
    public DiegeticTraitRow playerTraitsRow;
    public DiegeticTraitRow enemyTraitsRow;
    
    [Header("Buttons")]
    public DiegeticCombatButton endTurnButton;
    public DiegeticCombatButton daggerButton;
    
    [Header("Tooltip")]
    public WorldCombatTooltip tooltip;

    /// <summary>
    /// Only the buttons are moved here. Bars and trait rows are filled by the presenter's SetState
    /// and SetTokens calls.
    /// </summary>
    public void ShowAnimated(bool instant)
    {
        endTurnButton?.ShowAnimated(instant);
        daggerButton?.ShowAnimated(instant);
    }

    public void HideAnimated(bool instant)
    {
        playerHealthBar?.HideAll(instant);
        playerManaBar?.HideAll(instant);
        playerArmorBar?.HideAll(instant);
        playerDaggerBar?.HideAll(instant);

        enemyHealthBar?.HideAll(instant);
        enemyArmorBar?.HideAll(instant);

        playerTraitsRow?.HideAll(instant);
        enemyTraitsRow?.HideAll(instant);

        endTurnButton?.HideAnimated(instant);
        daggerButton?.HideAnimated(instant);

        // The tooltip always hides immediately, whatever the value of instant.
        if (tooltip != null)
            tooltip.HideImmediate();
    }

   
}
