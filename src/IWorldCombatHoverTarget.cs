using UnityEngine;

/// <summary>
/// A combat world object that reacts to hover and supplies tooltip text. A null anchor makes the
/// tooltip follow the mouse.
/// </summary>
public interface IWorldCombatHoverTarget
{
    void OnHoverEnter();
    void OnHoverExit();
    string GetTooltipTitle();
    string GetTooltipDescription();
    Transform GetTooltipAnchor();
}
