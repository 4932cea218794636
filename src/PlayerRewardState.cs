/*
 * Places the player at the reward point, sends the camera to the reward view, and opens the reward
 * sequence once the camera settles. FinishRewardState pops the state, but only after the sequence
 * has opened. Exit stops a pending open, closes the sequence, returns the camera to follow and
 * relocks the cursor.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerRewardState : PlayerState
{
    private Transform cameraPoint;
    private Transform playerRewardPoint;
    private float transitionDuration;

    private Action onSequenceOpened;
    private Action onSequenceClosed;

    private bool canExit = false;
    private Coroutine openRoutine;

    public PlayerRewardState(PlayerStateMachine sm, Transform cameraPoint, Transform playerRewardPoint, float duration, Action opened, Action closed) : base(sm)
    {
        this.cameraPoint = cameraPoint;
        this.playerRewardPoint = playerRewardPoint;
        this.transitionDuration = duration;
        this.onSequenceOpened = opened;
        this.onSequenceClosed = closed;
    }

    public override void Enter()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // The transform position is set directly, with no movement through the motor.
        if (playerRewardPoint != null)
            stateMachine.transform.position = playerRewardPoint.position;

        if (CameraController.Instance != null && cameraPoint != null)
            CameraController.Instance.MoveToPoint(cameraPoint, transitionDuration, true, 12f, 0.03f);

        // The cursor is freed at once, but the sequence opens only after this routine finishes.
        openRoutine = stateMachine.StartCoroutine(WaitForCameraAndOpen());
    }

    private IEnumerator WaitForCameraAndOpen()
    {
        while (CameraController.Instance != null && CameraController.Instance.IsTransitioning)
            yield return null;

        // One more frame after the camera transition, so the sequence opens at the camera's final
        // position.
        yield return null;

        onSequenceOpened?.Invoke();

        // Exit is allowed only after the opened callback has run.
        canExit = true;
    }

    public override void Exit()
    {
        // A pop before the camera settled must not open the sequence after it was closed.
        if (openRoutine != null)
            stateMachine.StopCoroutine(openRoutine);

        onSequenceClosed?.Invoke();

        CameraController.Instance?.ReturnToFollow(0.25f);

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Calls made before the sequence opened are ignored. Otherwise it returns the camera to follow
    /// over 0.25 seconds and pops.
    /// </summary>
    public void FinishRewardState()
    {
        if (!canExit) return;

        CameraController.Instance?.ReturnToFollow(0.25f);

        stateMachine.PopState();
    }
}
