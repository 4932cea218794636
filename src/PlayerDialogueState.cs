/*
 * Runs one dialogue from a start node while the camera either flies to a point or looks around in
 * place. Enter saves and frees the cursor, listens for the dialogue runner's end event, sets up
 * the camera, and starts the dialogue one frame later. When the dialogue ends or cannot start,
 * RequestExit ends the dialogue look, optionally returns the camera to follow, restores the saved
 * cursor, and pops the state one frame later. Exit repeats the unsubscribe, routine stops, look
 * end and cursor restore for any pop. dialogueStarted and exitRequested are never reset, so a
 * reused instance will not start a second dialogue.
 */
using UnityEngine;
using System.Collections;

public class PlayerDialogueState : PlayerState
{
    private Transform cameraPoint;
    private float transitionDuration;
    private DialogueNodeSO startNode;
    private DialogueParticipantSource participant;
    private readonly bool returnCameraToFollowOnExit;
    private readonly bool allowLook;
    private readonly float lookLimitDegrees;
    private readonly float lookMultiplier;
    private readonly bool suppressCameraMotion;

    private bool dialogueStarted = false;
    private bool exitRequested = false;

    private Coroutine startRoutine;
    private Coroutine exitRoutine;

    /// <summary>
    /// Cursor mode and visibility from before Enter, restored on exit so the caller's cursor setup
    /// comes back unchanged.
    /// </summary>
    private CursorLockMode prevLockMode;
    private bool prevCursorVisible;

    public PlayerDialogueState(
        PlayerStateMachine sm,
        Transform cameraPoint,
        float duration,
        DialogueNodeSO startNode,
        DialogueParticipantSource participant = null,
        bool returnCameraToFollowOnExit = true,
        bool allowLook = true,
        float lookLimitDegrees = 5f,
        float lookMultiplier = 0.01f,
        bool suppressCameraMotion = false
    ) : base(sm)
    {
        this.cameraPoint = cameraPoint;
        this.transitionDuration = duration;
        this.startNode = startNode;
        this.participant = participant;
        this.returnCameraToFollowOnExit = returnCameraToFollowOnExit;
        this.allowLook = allowLook;
        this.lookLimitDegrees = lookLimitDegrees;
        this.lookMultiplier = lookMultiplier;
        this.suppressCameraMotion = suppressCameraMotion;
    }

    public override void Enter()
    {
        prevLockMode = Cursor.lockState;
        prevCursorVisible = Cursor.visible;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (DialogueRunner.Instance != null)
            DialogueRunner.Instance.OnDialogueEnded += OnDialogueEnded;

        // The camera moves only when motion is not suppressed and a point exists. Otherwise it
        // looks in place. For example, with cameraPoint null and allowLook false,
        // BeginDialogueLook receives (0, 0), so no look movement is possible.
        if (!suppressCameraMotion && CameraController.Instance != null && cameraPoint != null)
        {
            CameraController.Instance.MoveToPoint(cameraPoint, transitionDuration, allowLook, lookLimitDegrees, lookMultiplier);
        }
        else if (CameraController.Instance != null)
        {
            CameraController.Instance.BeginDialogueLook(allowLook ? lookMultiplier : 0f, allowLook ? lookLimitDegrees : 0f);
        }

        // Starting one frame later gives the camera move and the event subscription a frame to
        // take effect before the runner begins.
        startRoutine = stateMachine.StartCoroutine(StartDialogueNextFrame());
    }

    private IEnumerator StartDialogueNextFrame()
    {
        yield return null;
        StartDialogueNow();
    }

    private void StartDialogueNow()
    {
        // Stops a late start after an exit has already begun, or a second start.
        if (dialogueStarted || exitRequested)
            return;

        // A missing runner or node leads straight to exit, so the state does not stay on the stack
        // with no dialogue running.
        if (DialogueRunner.Instance == null || startNode == null)
        {
            RequestExit();
            return;
        }

        dialogueStarted = true;
        DialogueRunner.Instance.StartDialogue(startNode, participant);
    }

    private void OnDialogueEnded()
    {
        RequestExit();
    }

    private void RequestExit()
    {
        // Repeated end events or failed starts schedule only one exit.
        if (exitRequested)
            return;

        exitRequested = true;

        if (DialogueRunner.Instance != null)
            DialogueRunner.Instance.OnDialogueEnded -= OnDialogueEnded;

        // Any exit routine already running is replaced, so the pop is scheduled once.
        if (exitRoutine != null)
            stateMachine.StopCoroutine(exitRoutine);

        exitRoutine = stateMachine.StartCoroutine(ExitNextFrameRoutine());
    }

    /// <summary>
    /// The camera and cursor are restored at once and the pop waits one frame, so it does not run
    /// inside the runner's end-event call.
    /// </summary>
    private IEnumerator ExitNextFrameRoutine()
    {
        if (CameraController.Instance != null)
        {
            CameraController.Instance.EndDialogueLook();
            if (returnCameraToFollowOnExit)
                CameraController.Instance.ReturnToFollow(transitionDuration);
        }

        Cursor.lockState = prevLockMode;
        Cursor.visible = prevCursorVisible;

        yield return null;

        // Guards against a missing state machine at the time the pop would run.
        if (stateMachine != null)
            stateMachine.PopState();
    }

    /// <summary>
    /// Runs for any pop, including the one scheduled above. The start routine is stopped so a
    /// dialogue never begins after the state has left.
    /// </summary>
    public override void Exit()
    {
        if (DialogueRunner.Instance != null)
            DialogueRunner.Instance.OnDialogueEnded -= OnDialogueEnded;

        if (startRoutine != null)
        {
            stateMachine.StopCoroutine(startRoutine);
            startRoutine = null;
        }

        if (exitRoutine != null)
        {
            stateMachine.StopCoroutine(exitRoutine);
            exitRoutine = null;
        }

        if (CameraController.Instance != null)
            CameraController.Instance.EndDialogueLook();

        Cursor.lockState = prevLockMode;
        Cursor.visible = prevCursorVisible;
    }
}
