/// <summary>
/// A hoverable, clickable world object found by DoorWorldRaycaster.
/// </summary>
public interface IWorldHoverTarget
{
    bool IsInteractable();
    void SetHovered(bool hovered);
    void TryClick();
}
