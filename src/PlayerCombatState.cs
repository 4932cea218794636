/*
 * Frees the cursor for combat, waits for any camera transition to finish, and then opens the
 * combat UI through the opened callback. The state leaves by itself when the combat manager raises
 * its combat-ended event: it closes the UI, returns the camera to follow, relocks the cursor and
 * pops. Exit runs the same unsubscribe, routine stop, UI close and cursor relock for a pop started
 * elsewhere. Both paths stop the pending open routine, so the UI cannot open after the state has
 * gone.
 */
using UnityEngine;
using System;
using System.Collections;

public class PlayerCombatState : PlayerState
{
    private Transform cameraPoint;
    private float transitionDuration;

    private PlayerInputReader input;
    private Action onOpenedUI;
    private Action onClosedUI;

    private bool isReady = false;
    private Coroutine openUiRoutine;

    public PlayerCombatState(PlayerStateMachine sm, Transform cameraPoint, float duration, Action opened, Action closed) : base(sm)
    {
        this.cameraPoint = cameraPoint;
        this.transitionDuration = duration;
        this.input = sm.Input;
        this.onOpenedUI = opened;
        this.onClosedUI = closed;
    }

    public override void Enter()
    {
        Debug.Log("[PlayerCombatState] Enter");
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // The subscription is made only if the manager exists at Enter; without it, the end of
        // combat is never heard and only an external pop leaves this state.
        if (CombatManager.Instance != null)
            CombatManager.Instance.OnCombatEnded += OnCombatEndedFromManager;

        // A routine left over from an earlier Enter is stopped first, so the opened callback is
        // not invoked twice.
        if (openUiRoutine != null)
            stateMachine.StopCoroutine(openUiRoutine);

        openUiRoutine = stateMachine.StartCoroutine(OpenUiWhenCameraReady());
    }

    private IEnumerator OpenUiWhenCameraReady()
    {
        // With no camera controller the loop ends at once and the UI opens after the single extra
        // frame below.
        while (CameraController.Instance != null && CameraController.Instance.IsTransitioning)
            yield return null;

        // One more frame after the transition ends, so the UI opens only after the camera's final
        // position has been applied.
        yield return null;

        Debug.Log("[PlayerCombatState] Camera ready, opening combat UI");
        onOpenedUI?.Invoke();
        isReady = true;
        openUiRoutine = null;
    }

    private void OnCombatEndedFromManager()
    {
        Debug.Log("[PlayerCombatState] OnCombatEndedFromManager");
        TryCleanupAndExit();
    }

    private void TryCleanupAndExit()
    {
        if (CombatManager.Instance != null)
            CombatManager.Instance.OnCombatEnded -= OnCombatEndedFromManager;

        if (openUiRoutine != null)
        {
            stateMachine.StopCoroutine(openUiRoutine);
            openUiRoutine = null;
        }

        onClosedUI?.Invoke();
        // Returns the camera to follow over 0.25 seconds.
        CameraController.Instance?.ReturnToFollow(0.25f);

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // The pop comes last, after the handler is removed and the UI is closed.
        stateMachine.PopState();
    }

    public override void Exit()
    {
        Debug.Log("[PlayerCombatState] Exit");

        if (CombatManager.Instance != null)
            CombatManager.Instance.OnCombatEnded -= OnCombatEndedFromManager;

        if (openUiRoutine != null)
        {
            stateMachine.StopCoroutine(openUiRoutine);
            openUiRoutine = null;
        }

        onClosedUI?.Invoke();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public override void Update()
    {
    }
}
