using UnityEngine.InputSystem;

/// <summary>
/// The C# class Unity generates from the PlayerInputActions asset: one map, Player, with Move (WASD),
/// Look (mouse delta), Interact (E), Drag (left mouse button) and Pause (Escape).
/// </summary>
public class PlayerInputActions
{
    private readonly InputActionMap m_Player;

    /// <summary>
    /// Each read builds a new struct, but its actions come from the one map, so they are the same
    /// objects every time.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);

    public PlayerInputActions()
    {
        m_Player = new InputActionMap("Player");
        // The 2DVector composite turns the four keys into one Vector2; opposite keys held together
        // cancel.
        m_Player.AddAction("Move", InputActionType.Value).AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        m_Player.AddAction("Look", InputActionType.Value, "<Mouse>/delta");
        m_Player.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        m_Player.AddAction("Drag", InputActionType.Button, "<Mouse>/leftButton");
        m_Player.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
    }

    /// <summary>
    /// Actions fire only after Enable.
    /// </summary>
    public void Enable() => m_Player.Enable();
    public void Disable() => m_Player.Disable();

    public struct PlayerActions
    {
        private readonly PlayerInputActions m_Wrapper;
        public PlayerActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_Player.FindAction("Move");
        public InputAction Look => m_Wrapper.m_Player.FindAction("Look");
        public InputAction Interact => m_Wrapper.m_Player.FindAction("Interact");
        public InputAction Drag => m_Wrapper.m_Player.FindAction("Drag");
        public InputAction Pause => m_Wrapper.m_Player.FindAction("Pause");
    }
}
