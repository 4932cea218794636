/*
 * Wraps a PlayerInputActions instance as one shared input source. Continuous values (move, look,
 * scroll) are exposed as properties, and button edges are re-raised as plain C# events. Awake
 * claims the static Instance and creates the actions. OnEnable enables the actions and attaches
 * handlers; OnDisable detaches them, disables the actions and zeroes every cached value. Scroll is
 * polled from the current mouse each frame rather than read through an action.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Reads input from the generated PlayerInputActions C# class.
/// </summary>
public class PlayerInputReader : MonoBehaviour
{
    /// <summary>
    /// Created in Awake, or in OnEnable when Awake left it null.
    /// </summary>
    private PlayerInputActions inputActions;

    public static PlayerInputReader Instance { get; private set; }

    public Vector2 MoveValue { get; private set; }
    public Vector2 LookValue { get; private set; }
    public Vector2 ScrollValue { get; private set; }
    /// <summary>
    /// True between Interact's started and canceled callbacks; reset to false on disable.
    /// </summary>
    public bool IsInteractHeld { get; private set; }

    public event System.Action InteractPressed;
    public event System.Action InteractReleased;
    public event System.Action DragPressed;
    public event System.Action DragReleased;
    /// <summary>
    /// Raised once per press, on Pause started. PauseMenuController toggles the menu from this
    /// event.
    /// </summary>
    public event System.Action PausePressed;

    private void Awake()
    {
        // A second reader destroys its own GameObject and leaves the existing Instance in place.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        inputActions = new PlayerInputActions();
    }

    private void OnEnable()
    {
        if (inputActions == null)
        {
            inputActions = new PlayerInputActions();
        }

        // Handlers are attached on every enable and detached on every disable, so each enable adds
        // exactly one of each.
        inputActions.Enable();

        inputActions.Player.Move.performed += OnMovePerformed;
        inputActions.Player.Move.canceled += OnMoveCanceled;

        inputActions.Player.Look.performed += OnLookPerformed;
        inputActions.Player.Look.canceled += OnLookCanceled;

        // Interact, Drag and Pause use started, so events fire as soon as the press begins; each
        // is paired with canceled for release.
        inputActions.Player.Interact.started += OnInteractStarted;
        inputActions.Player.Interact.canceled += OnInteractCanceled;

        inputActions.Player.Drag.started += OnDragStarted;
        inputActions.Player.Drag.canceled += OnDragCanceled;

        inputActions.Player.Pause.started += OnPauseStarted;
    }

    private void OnDisable()
    {
        if (inputActions == null)
        {
            return;
        }

        inputActions.Player.Move.performed -= OnMovePerformed;
        inputActions.Player.Move.canceled -= OnMoveCanceled;

        inputActions.Player.Look.performed -= OnLookPerformed;
        inputActions.Player.Look.canceled -= OnLookCanceled;

        inputActions.Player.Interact.started -= OnInteractStarted;
        inputActions.Player.Interact.canceled -= OnInteractCanceled;

        inputActions.Player.Drag.started -= OnDragStarted;
        inputActions.Player.Drag.canceled -= OnDragCanceled;

        inputActions.Player.Pause.started -= OnPauseStarted;

        inputActions.Disable();

        // Clearing the cached values means readers see no movement, look, scroll or held interact
        // while this component is disabled.
        MoveValue = Vector2.zero;
        LookValue = Vector2.zero;
        ScrollValue = Vector2.zero;
        IsInteractHeld = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnMovePerformed(InputAction.CallbackContext ctx)
    {
        // Keeps the last performed vector until canceled sets it back to zero.
        MoveValue = ctx.ReadValue<Vector2>();
    }

    private void OnMoveCanceled(InputAction.CallbackContext ctx)
    {
        MoveValue = Vector2.zero;
    }

    private void OnLookPerformed(InputAction.CallbackContext ctx)
    {
        LookValue = ctx.ReadValue<Vector2>();
    }

    private void OnLookCanceled(InputAction.CallbackContext ctx)
    {
        LookValue = Vector2.zero;
    }

    private void OnInteractStarted(InputAction.CallbackContext ctx)
    {
        IsInteractHeld = true;
        InteractPressed?.Invoke();
    }

    private void OnInteractCanceled(InputAction.CallbackContext ctx)
    {
        IsInteractHeld = false;
        InteractReleased?.Invoke();
    }

    private void OnDragStarted(InputAction.CallbackContext ctx)
    {
        DragPressed?.Invoke();
    }

    private void OnDragCanceled(InputAction.CallbackContext ctx)
    {
        DragReleased?.Invoke();
    }

    private void OnPauseStarted(InputAction.CallbackContext ctx)
    {
        PausePressed?.Invoke();
    }

    private void Update()
    {
        if (Mouse.current != null)
        {
            // Read straight from the mouse device each frame; with no mouse, scroll is zero.
            // Update doesn't run while disabled, so the zero set in OnDisable holds.
            ScrollValue = Mouse.current.scroll.ReadValue();
        }
        else
        {
            ScrollValue = Vector2.zero;
        }
    }
}
