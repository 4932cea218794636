/// <summary>
/// One enemy weakness or resistance icon in CombatUI: the same icon-with-fallback-text as a recipe
/// ingredient's, so without a sprite the damage type's name is shown instead.
/// </summary>
public class CombatTraitIconUI : RecipeIngredientIconUI
{
}
