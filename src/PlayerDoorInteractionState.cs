/*
 * Drives the close-up view of a door: the camera moves to an interaction point, and the door UI
 * opens once the camera settles. A scroll swaps between that view and a grille view while the door
 * is closed. The interact press, or the door reporting itself closed, tears everything down and
 * pops. Entering the grille view, or the door turning ajar or fully open, can push a one-time
 * first-encounter dialogue. Returning from it goes through Resume, which restores the grille view
 * or reopens the UI without repeating the camera move. Flags coordinate the coroutines: canExit
 * gates input, isSwitchingView blocks overlapping swaps, isExiting ends every loop, and uiOpened
 * keeps the open and close callbacks paired.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerDoorInteractionState : PlayerState
{
    private Transform interactionCameraPoint;
    private Transform grilleCameraPoint;
    private float transitionDuration;
    private DoorController doorController;

    private PlayerInputReader input;
    private Action onOpenedUI;
    private Action onClosedUI;

    private bool canExit = false;
    private bool isGrilleView = false;
    private bool isSwitchingView = false;
    /// <summary>
    /// These three flags are set when the dialogue is pushed. Resume reads them to decide whether
    /// to go back to the grille view.
    /// </summary>
    private bool resumeAfterDialogue = false;
    private bool firstEncounterDialogueStarted = false;
    private bool shouldReturnToGrilleAfterDialogue = false;
    private bool isExiting = false;
    private bool uiOpened = false;

    /// <summary>
    /// Unscaled time before which scroll input is ignored, so one wheel gesture toggles the view
    /// only once.
    /// </summary>
    private float nextScrollToggleTime = 0f;
    private Coroutine scrollWatcherCoroutine;
    private Coroutine waitCameraCoroutine;
    private Coroutine resumeCameraCoroutine;

    /// <summary>
    /// Overrides the base false; Resume here calls StartState with resumedFromChild set to true.
    /// </summary>
    public override bool UseResumeInsteadOfEnterOnPop => true;

    public PlayerDoorInteractionState(PlayerStateMachine sm, Transform cameraPoint, DoorController doorController, float duration, Action opened, Action closed) : base(sm)
    {
        this.interactionCameraPoint = cameraPoint;
        this.transitionDuration = duration;
        this.doorController = doorController;
        this.input = sm.Input;
        this.onOpenedUI = opened;
        this.onClosedUI = closed;
        // Read once at construction. A null door controller leaves no grille point, which turns
        // off the grille toggle.
        this.grilleCameraPoint = doorController != null ? doorController.grilleCameraPoint : null;
    }

    public override void Enter()
    {
        StartState(resumedFromChild: false);
    }

    public override void Resume()
    {
        StartState(resumedFromChild: true);
    }

    /// <summary>
    /// Resets the per-entry flags but not isGrilleView. That flag keeps its value across a
    /// dialogue, and Cleanup clears it on leaving.
    /// </summary>
    private void StartState(bool resumedFromChild)
    {
        isExiting = false;
        canExit = false;
        isSwitchingView = false;
        uiOpened = false;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // StartState subscribes on every Enter and Resume, and Cleanup removes the same handlers.
        // Each entry must be matched by Exit or CloseAndLeave, or the handlers would fire twice.
        input.InteractPressed += TryExit;

        if (doorController != null)
        {
            doorController.OnDoorClosed += OnDoorClosedFromController;
            doorController.OnStateChanged += OnDoorStateChanged;
        }

        // Returning from the first-encounter dialogue: the camera move to the interaction point is
        // skipped.
        if (resumedFromChild && resumeAfterDialogue)
        {
            resumeAfterDialogue = false;

            if (shouldReturnToGrilleAfterDialogue)
            {
                // The flag is set before the camera moves, so the next scroll toggles back out of
                // the grille.
                isGrilleView = true;
                resumeCameraCoroutine = stateMachine.StartCoroutine(ResumeToGrilleAfterDialogueRoutine());
            }
            else
            {
                // The dialogue was pushed with no camera point and without returning the camera to
                // follow, so the interaction view is still in place and the UI can reopen at once.
                canExit = true;
                OpenUI();
            }

            shouldReturnToGrilleAfterDialogue = false;
        }
        else
        {
            if (CameraController.Instance != null && interactionCameraPoint != null)
            {
                // Interaction view lets the player look 12 degrees around the point, with a 0.03
                // look multiplier.
                CameraController.Instance.MoveToPoint(interactionCameraPoint, transitionDuration, true, 12f, 0.03f);
            }

            waitCameraCoroutine = stateMachine.StartCoroutine(WaitForCameraAndOpenUI());
        }

        scrollWatcherCoroutine = stateMachine.StartCoroutine(WatchScrollRoutine());
    }

    /// <summary>
    /// Guarded so the opened callback fires once per open, and never once leaving has begun.
    /// </summary>
    private void OpenUI()
    {
        if (uiOpened || isExiting)
            return;

        uiOpened = true;
        onOpenedUI?.Invoke();
    }

    private void CloseUI()
    {
        if (!uiOpened)
            return;

        uiOpened = false;
        onClosedUI?.Invoke();
    }

    private IEnumerator WaitForCameraAndOpenUI()
    {
        while (!isExiting && CameraController.Instance != null && CameraController.Instance.IsTransitioning)
            yield return null;

        if (isExiting)
            yield break;

        // One more frame after the transition ends. canExit stays false until then, so neither
        // interact nor scroll acts during the camera move.
        yield return null;

        canExit = true;
        OpenUI();
    }

    /// <summary>
    /// Turns grille inspection back on, moves to the grille point with a 2-degree look limit, then
    /// re-enables input and the UI.
    /// </summary>
    private IEnumerator ResumeToGrilleAfterDialogueRoutine()
    {
        if (doorController != null)
            doorController.SetGrilleInspection(true);

        if (CameraController.Instance != null && grilleCameraPoint != null)
        {
            CameraController.Instance.MoveToPoint(grilleCameraPoint, transitionDuration, true, 2f, 0.03f);

            while (!isExiting && CameraController.Instance != null && CameraController.Instance.IsTransitioning)
                yield return null;
        }

        if (isExiting)
            yield break;

        yield return null;

        canExit = true;
        OpenUI();
    }

    /// <summary>
    /// Polls scroll input every frame until leaving. For example, a wheel value of y = 0.5 (above
    /// 0.1) in the interaction view, with the door Closed and a grille point set, runs the grille
    /// entry to completion. It then blocks scrolling for 0.35 seconds. The cooldown is also set
    /// when the scroll did nothing, such as an open door in the interaction view.
    /// </summary>
    private IEnumerator WatchScrollRoutine()
    {
        while (!isExiting)
        {
            if (canExit && !isSwitchingView && Time.unscaledTime >= nextScrollToggleTime)
            {
                float scrollY = input != null ? input.ScrollValue.y : 0f;

                if (Mathf.Abs(scrollY) > 0.1f)
                {
                    if (!isGrilleView)
                    {
                        if (doorController != null && doorController.CurrentState == DoorController.State.Closed && grilleCameraPoint != null)
                        {
                            // Yielding the nested routine pauses this loop until the whole swap,
                            // including its camera wait, has finished.
                            yield return DoGrilleToggle(true);
                        }
                    }
                    else
                    {
                        yield return DoGrilleToggle(false);
                    }

                    nextScrollToggleTime = Time.unscaledTime + 0.35f;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Checks its targets first. It then waits 0.5 real-time seconds with isSwitchingView set,
    /// which blocks further scroll toggles and door-state dialogue triggers during the swap.
    /// </summary>
    private IEnumerator DoGrilleToggle(bool enterGrille)
    {
        if (doorController == null || CameraController.Instance == null)
            yield break;

        if (enterGrille && grilleCameraPoint == null)
            yield break;

        if (!enterGrille && interactionCameraPoint == null)
            yield break;

        isSwitchingView = true;

        yield return new WaitForSecondsRealtime(0.5f);

        if (enterGrille)
        {
            doorController.SetGrilleInspection(true);
            yield return SwitchCameraToRoutine(grilleCameraPoint);

            isGrilleView = true;

            // Reaching the grille view is one of the two triggers for the first-encounter
            // dialogue. The other is the door opening.
            TryStartFirstEncounterDialogue();
        }
        else
        {
            doorController.SetGrilleInspection(false);
            yield return SwitchCameraToRoutine(interactionCameraPoint);

            isGrilleView = false;
        }

        isSwitchingView = false;
    }

    /// <summary>
    /// Moves the camera with a 2-degree look limit. It returns once the transition ends plus one
    /// frame, or early if leaving begins.
    /// </summary>
    private IEnumerator SwitchCameraToRoutine(Transform targetPoint)
    {
        if (CameraController.Instance == null || targetPoint == null)
            yield break;

        CameraController.Instance.MoveToPoint(targetPoint, transitionDuration, true, 2f, 0.03f);

        while (!isExiting && CameraController.Instance != null && CameraController.Instance.IsTransitioning)
            yield return null;

        if (isExiting)
            yield break;

        yield return null;
    }

    private void OnDoorStateChanged(DoorController.State newState)
    {
        // Door changes count only while the view is settled and usable.
        if (!canExit || isSwitchingView || isExiting)
            return;

        if (newState == DoorController.State.Ajar || newState == DoorController.State.FullyOpen)
            TryStartFirstEncounterDialogue();
    }

    /// <summary>
    /// Starts at most once per instance. It also needs the controller to hand over a start node and
    /// to report a current participant; otherwise nothing changes.
    /// </summary>
    private void TryStartFirstEncounterDialogue()
    {
        if (firstEncounterDialogueStarted || doorController == null || isExiting)
            return;

        DialogueNodeSO startNode;
        if (!doorController.TryConsumeDoorFirstEncounterDialogueNode(out startNode))
            return;

        DialogueParticipantSource participant = doorController.GetCurrentDialogueParticipant();
        if (participant == null)
            return;

        firstEncounterDialogueStarted = true;
        resumeAfterDialogue = true;
        // Records the current view so Resume can go back to the grille, since the grille point is
        // also passed to the dialogue as its camera target.
        shouldReturnToGrilleAfterDialogue = isGrilleView;

        // Input is disabled and the UI closed before the push, so nothing here reacts while the
        // dialogue owns the screen.
        canExit = false;
        CloseUI();

        // Arguments: grille point or none, zero transition time, no return to follow on exit, look
        // allowed within 0.4 degrees at a 0.0005 multiplier, and camera motion not suppressed.
        stateMachine.PushState(
            new PlayerDialogueState(
                stateMachine,
                isGrilleView ? grilleCameraPoint : null,
                0f,
                startNode,
                participant,
                false,
                true,
                0.4f,
                0.0005f,
                false
            )
        );
    }

    /// <summary>
    /// Bound to the interact press. It is ignored until the camera has settled and the UI is open.
    /// </summary>
    private void TryExit()
    {
        if (!canExit || isExiting)
            return;

        CloseAndLeave(true);
    }

    /// <summary>
    /// A door closing ends the interaction even before canExit is set, for example during the
    /// opening camera move.
    /// </summary>
    private void OnDoorClosedFromController()
    {
        if (isExiting)
            return;

        CloseAndLeave(true);
    }

    /// <summary>
    /// The flags are set first so running loops stop and a second leave request returns early.
    /// Grille inspection is turned off, the UI closed and subscriptions removed before the camera
    /// returns over 0.25 seconds. The pop comes last.
    /// </summary>
    private void CloseAndLeave(bool returnToFollow)
    {
        if (isExiting)
            return;

        isExiting = true;
        canExit = false;
        isSwitchingView = false;

        if (doorController != null)
            doorController.SetGrilleInspection(false);

        CloseUI();

        Cleanup();

        if (returnToFollow)
            CameraController.Instance?.ReturnToFollow(0.25f);

        stateMachine.PopState();
    }

    /// <summary>
    /// Removes this state's handlers, stops all three coroutines and clears the grille view.
    /// Removing a handler that is no longer attached has no effect.
    /// </summary>
    private void Cleanup()
    {
        try
        {
            input.InteractPressed -= TryExit;
        }
        catch
        {
        }

        if (doorController != null)
        {
            doorController.OnDoorClosed -= OnDoorClosedFromController;
            doorController.OnStateChanged -= OnDoorStateChanged;
        }

        if (scrollWatcherCoroutine != null)
        {
            stateMachine.StopCoroutine(scrollWatcherCoroutine);
            scrollWatcherCoroutine = null;
        }

        if (waitCameraCoroutine != null)
        {
            stateMachine.StopCoroutine(waitCameraCoroutine);
            waitCameraCoroutine = null;
        }

        if (resumeCameraCoroutine != null)
        {
            stateMachine.StopCoroutine(resumeCameraCoroutine);
            resumeCameraCoroutine = null;
        }

        isGrilleView = false;
    }

    /// <summary>
    /// Runs without popping. After CloseAndLeave it changes nothing further, because CloseUI checks
    /// uiOpened and every coroutine reference is already null.
    /// </summary>
    public override void Exit()
    {
        Cleanup();
        CloseUI();
    }
}
