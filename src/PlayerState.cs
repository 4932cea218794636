/*
 * Base for the player states run by PlayerStateMachine. Every hook does nothing unless overridden.
 */
using UnityEngine;

public abstract class PlayerState
{
    protected PlayerStateMachine stateMachine;

    protected PlayerState(PlayerStateMachine stateMachine)
    {
        this.stateMachine = stateMachine;
    }

    public virtual bool UseResumeInsteadOfEnterOnPop => false;
    public virtual void Enter() { }
    /// <summary>
    /// Unless overridden, resuming simply re-runs Enter.
    /// </summary>
    public virtual void Resume() { Enter(); }
    public virtual void Exit() { }
    public virtual void Update() { }
    public virtual void FixedUpdate() { }

}
