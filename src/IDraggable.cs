/// <summary>
/// Marks an object the player can drag; the centre prompt shows the drag hint over it.
/// </summary>
public interface IDraggable
{
}
