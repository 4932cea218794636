/*
 * Holds references to the in-world combat widgets for the presenter and shows or hides them as a
 * group. Every reference may be left unassigned, and each one is null-checked before use.
 */
using UnityEngine;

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
    /// Only the two buttons move in here. The bars and trait rows are left alone; the presenter
    /// sends them values after calling this.
    /// </summary>
    public void ShowAnimated(bool instant)
    {
        if (endTurnButton != null)
            endTurnButton.ShowAnimated(instant);
        if (daggerButton != null)
            daggerButton.ShowAnimated(instant);
    }

    /// <summary>
    /// Hides every bar, trait row and button with the given instant flag. The tooltip is always
    /// hidden at once, whatever the flag is.
    /// </summary>
    public void HideAnimated(bool instant)
    {
        if (playerHealthBar != null)
            playerHealthBar.HideAll(instant);
        if (playerManaBar != null)
            playerManaBar.HideAll(instant);
        if (playerArmorBar != null)
            playerArmorBar.HideAll(instant);
        if (playerDaggerBar != null)
            playerDaggerBar.HideAll(instant);

        if (enemyHealthBar != null)
            enemyHealthBar.HideAll(instant);
        if (enemyArmorBar != null)
            enemyArmorBar.HideAll(instant);

        if (playerTraitsRow != null)
            playerTraitsRow.HideAll(instant);
        if (enemyTraitsRow != null)
            enemyTraitsRow.HideAll(instant);

        if (endTurnButton != null)
            endTurnButton.HideAnimated(instant);
        if (daggerButton != null)
            daggerButton.HideAnimated(instant);

        if (tooltip != null)
            tooltip.HideImmediate();
    }

   
}
