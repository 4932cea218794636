/*
 * Runs one current player state at a time and forwards Update and FixedUpdate to it. A stack lets
 * a state be replaced for a while and later restored. SwitchState replaces the current state
 * without stacking it, and PushState stacks it before entering the new one. PopState exits the
 * current state and restores the last stacked one; ResetToMoveState discards the stack and enters
 * a fresh move state.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerInputReader))]
public class PlayerStateMachine : MonoBehaviour
{
    /// <summary>
    /// Null after PopState on an empty stack; Update and FixedUpdate then do nothing.
    /// </summary>
    public PlayerState CurrentState { get; private set; }
    private readonly System.Collections.Generic.Stack<PlayerState> stateStack = new System.Collections.Generic.Stack<PlayerState>();

    public PlayerInputReader Input { get; private set; }

    private void Awake()
    {
        Input = GetComponent<PlayerInputReader>();
    }

    private void Start()
    {
        // Runs after Awake, so Input is already assigned when the first state enters.
        SwitchState(new PlayerMoveState(this));
    }

    private void Update()
    {
        CurrentState?.Update();
    }

    private void FixedUpdate()
    {
        CurrentState?.FixedUpdate();
    }

    public void SwitchState(PlayerState newState)
    {
        Debug.Log("SwitchState: " + CurrentState?.GetType().Name + " -> " + newState?.GetType().Name);
        // The stack is left untouched, so a later PopState returns to whatever was pushed before
        // this switch.
        CurrentState?.Exit();
        CurrentState = newState;
        CurrentState?.Enter();
    }

    public void PushState(PlayerState newState)
    {
        Debug.Log("PushState: " + CurrentState?.GetType().Name + " -> " + newState?.GetType().Name);

        // Сохраняем текущее состояние в стек
        if (CurrentState != null)
        {
            stateStack.Push(CurrentState);
        }

        // The suspended state gets Exit now and Enter again when popped (Resume instead when its
        // UseResumeInsteadOfEnterOnPop is true), so states must handle re-entry.
        CurrentState?.Exit();
        CurrentState = newState;
        CurrentState?.Enter();
    }

    public void PopState()
    {
        Debug.Log("PopState from: " + CurrentState?.GetType().Name);

        CurrentState?.Exit();

        // Возвращаем предыдущее состояние из стека
        if (stateStack.Count > 0)
        {
            CurrentState = stateStack.Pop();
        }
        else
        {
            // Popping an empty stack leaves the machine with no active state.
            CurrentState = null;
        }

        Debug.Log("PopState to: " + (CurrentState?.GetType().Name ?? "NULL"));
        if (CurrentState != null && CurrentState.UseResumeInsteadOfEnterOnPop)
            CurrentState.Resume();
        else
            CurrentState?.Enter();
    }

    public void ResetToMoveState()
    {
        // Очищаем стек состояний
        while (stateStack.Count > 0)
        {
            stateStack.Pop();
        }

        // Stacked states are discarded without Exit; only the current state gets Exit.
        CurrentState?.Exit();
        CurrentState = new PlayerMoveState(this);
        CurrentState.Enter();
    }
}
