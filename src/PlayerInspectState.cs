using UnityEngine;

/// <summary>
/// Inspecting an object such as the recipe book: the camera moves to its point and may look around a
/// little, the cursor is free, and Interact leaves back to the state below.
/// </summary>
public class PlayerInspectState : PlayerState
{
    private readonly Transform cameraPoint;
    private readonly float transitionDuration;

    private CursorLockMode prevLockMode;
    private bool prevCursorVisible;

    public PlayerInspectState(PlayerStateMachine sm, Transform cameraPoint, float transitionDuration) : base(sm)
    {
        this.cameraPoint = cameraPoint;
        this.transitionDuration = transitionDuration;
    }

    public override void Enter()
    {
        prevLockMode = Cursor.lockState;
        prevCursorVisible = Cursor.visible;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (CameraController.Instance != null && cameraPoint != null)
            CameraController.Instance.MoveToPoint(cameraPoint, transitionDuration, true, 5f, 0.03f);

        stateMachine.Input.InteractPressed += Leave;
    }

    public override void Exit()
    {
        stateMachine.Input.InteractPressed -= Leave;
        Cursor.lockState = prevLockMode;
        Cursor.visible = prevCursorVisible;
    }

    private void Leave()
    {
        CameraController.Instance?.ReturnToFollow(transitionDuration);
        stateMachine.PopState();
    }
}
