/// <summary>
/// Something the player can interact with. Interact receives the player's state machine, so the
/// target can push a state.
/// </summary>
public interface IInteractable
{
    void Interact(PlayerStateMachine player);
}
