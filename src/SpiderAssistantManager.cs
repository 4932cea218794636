/*
 * Runs the ceiling spider assistant. A gaze zone calls RequestReveal, and a coroutine then places
 * that room's spider visual at its anchor, turns it toward the player, plays its reveal animation
 * and pushes a dialogue state onto the player. The intro node plays once, then the after-first-day
 * node once per NotifyFirstDayCompleted, and otherwise the default node. When the dialogue ends,
 * the spider hides, and the first ended conversation releases the visitor arrival block. Between
 * the first exit from the start room and that first talk, reminder whispers repeat at random
 * intervals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpiderAssistantManager : MonoBehaviour
{
    public static SpiderAssistantManager Instance { get; private set; }

    [Header("Visual")]
    public SpiderAssistantVisual spiderPrefab;
    public Transform visualRoot;
    public Transform startRoomAnchor;
    public Transform mainRoomAnchor;

    [Header("Whisper UI")]
    public SpiderWhisperUI whisperUI;

    [TextArea] public string firstExitWhisper = "Господин... господин, это я, я здесь, на потолке.";
    [TextArea] public List<string> reminderWhispers = new List<string>();

    [Tooltip("Через сколько секунд после первого шепота начинать повторные напоминания.")]
    public float firstReminderDelay = 5f;

    [Tooltip("Интервал между повторными шепотами, пока игрок не поговорил с паучихой.")]
    public Vector2 reminderIntervalRange = new Vector2(7f, 12f);

    [Tooltip("Длительность показа повторных шепотов.")]
    public float reminderWhisperDuration = 2.8f;

    [Header("Dialogue nodes")]
    public DialogueNodeSO introNode;
    public DialogueNodeSO afterFirstDayNode;
    public DialogueNodeSO defaultNode;

    [Header("Reveal")]
    public float revealDialogueDelay = 0.15f;

    /// <summary>
    /// Holds one visual per room, created on first reveal and reused afterwards; an entry whose
    /// object was destroyed is rebuilt by GetOrCreateVisual.
    /// </summary>
    private readonly Dictionary<SpiderAssistantRoom, SpiderAssistantVisual> roomSpiders = new Dictionary<SpiderAssistantRoom, SpiderAssistantVisual>();

    /// <summary>
    /// Room whose spider is currently shown, or null. While it is set, reminder whispers stay
    /// silent and a reveal of another room hides it first.
    /// </summary>
    private SpiderAssistantRoom? activeRoom = null;
    /// <summary>
    /// Set for the whole reveal coroutine; RequestReveal drops calls while it is true, so gaze
    /// retriggers cannot stack reveals.
    /// </summary>
    private bool revealInProgress = false;

    private bool introDialoguePlayed = false;
    private bool firstDayCompleted = false;
    private bool afterFirstDayDialoguePlayed = false;

    /// <summary>
    /// Reminders can never start before this is true, so they depend on NotifyPlayerLeftStartRoom
    /// having been called once.
    /// </summary>
    private bool firstExitWhisperPlayed = false;
    /// <summary>
    /// Once true, it stops the reminder loop and keeps it from restarting.
    /// </summary>
    private bool hasTalkedToSpiderAtLeastOnce = false;
    /// <summary>
    /// Makes sure ReleaseInitialArrivalBlock is called at most once.
    /// </summary>
    private bool initialVisitorFlowReleased = false;

    /// <summary>
    /// Tracks the single running animated hide and its room so that a reveal of that room, or a
    /// newer hide, can stop it.
    /// </summary>
    private Coroutine hideRoutine;
    private SpiderAssistantRoom hidingRoom;
    private Coroutine whisperReminderRoutine;
    private DialogueNodeSO activeSpiderDialogueNode;

    /// <summary>
    /// Keeps a single instance; any later copy destroys its own GameObject before touching
    /// Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (visualRoot == null)
            visualRoot = transform;
    }

    /// <summary>
    /// Only the first call shows the whisper; its duration is fixed at 2.8 seconds instead of
    /// reminderWhisperDuration.
    /// </summary>
    public void NotifyPlayerLeftStartRoom()
    {
        if (firstExitWhisperPlayed)
            return;

        firstExitWhisperPlayed = true;

        if (whisperUI != null)
            whisperUI.ShowWhisper(firstExitWhisper, 2.8f);

        StartReminderWhispersIfNeeded();
    }

    /// <summary>
    /// Clearing afterFirstDayDialoguePlayed re-arms the after-first-day node, so each call makes
    /// the next conversation use it once more.
    /// </summary>
    public void NotifyFirstDayCompleted()
    {
        firstDayCompleted = true;
        afterFirstDayDialoguePlayed = false;
    }

    public void RequestReveal(SpiderAssistantRoom room)
    {
        if (revealInProgress)
            return;

        // Reminders pause for the reveal; each early exit and a failed dialogue start turns them
        // back on.
        StopReminderWhispers();
        StartCoroutine(RevealRoutine(room));
    }

    private IEnumerator RevealRoutine(SpiderAssistantRoom room)
    {
        revealInProgress = true;

        SpiderAssistantVisual visual = GetOrCreateVisual(room);
        if (visual == null)
        {
            revealInProgress = false;
            StartReminderWhispersIfNeeded();
            yield break;
        }

        // Only one spider is visible at a time, so a spider in another room is hidden instantly
        // with no animation.
        if (activeRoom.HasValue && activeRoom.Value != room)
            HideRoom(activeRoom.Value, instant: true);

        activeRoom = room;

        Transform anchor = GetAnchor(room);
        if (anchor == null)
        {
            revealInProgress = false;
            StartReminderWhispersIfNeeded();
            yield break;
        }

        // A hide of this room still running from the last dialogue would deactivate the spider
        // revealed here.
        if (hideRoutine != null && hidingRoom == room)
        {
            StopCoroutine(hideRoutine);
            hideRoutine = null;
        }

        // SetParent keeps the world position. The visual is then snapped to the anchor at unit
        // scale and turned toward the player, and that pose becomes the base that its reveal and
        // hide animations move around.
        visual.transform.SetParent(visualRoot, true);
        visual.transform.position = anchor.position;
        visual.transform.rotation = anchor.rotation;
        visual.transform.localScale = Vector3.one;
        FacePlayerFlat(visual.transform);
        visual.SetBasePoseFromCurrentTransform();

        visual.gameObject.SetActive(true);
        // The root is active but its legs and body are off, so the reveal builds up from nothing.
        visual.HideInstant();

        yield return visual.RevealRoutine();
        yield return new WaitForSeconds(revealDialogueDelay);

        bool dialogueStarted = StartSpiderDialogue(visual);

        revealInProgress = false;

        // Reminders resume when no dialogue could start (no runner, no node or no player), but
        // only if the player has never talked to the spider.
        if (!dialogueStarted && !hasTalkedToSpiderAtLeastOnce)
            StartReminderWhispersIfNeeded();
    }

    private SpiderAssistantVisual GetOrCreateVisual(SpiderAssistantRoom room)
    {
        // A cached entry is reused only while its Unity object still exists; a destroyed one fails
        // the null check and is replaced.
        if (roomSpiders.TryGetValue(room, out SpiderAssistantVisual existingVisual) && existingVisual != null)
            return existingVisual;

        if (spiderPrefab == null)
        {
            Debug.LogError("[SpiderAssistant] spiderPrefab not assigned.");
            return null;
        }

        Transform anchor = GetAnchor(room);
        if (anchor == null)
        {
            Debug.LogError($"[SpiderAssistant] Anchor for room {room} is missing.");
            return null;
        }

        SpiderAssistantVisual newVisual = Instantiate(spiderPrefab, visualRoot);
        newVisual.transform.position = anchor.position;
        newVisual.transform.rotation = anchor.rotation;
        newVisual.transform.localScale = Vector3.one;
        FacePlayerFlat(newVisual.transform);
        // Created inactive; the reveal coroutine activates it after placing it.
        newVisual.gameObject.SetActive(false);

        roomSpiders[room] = newVisual;
        return newVisual;
    }

    private Transform GetAnchor(SpiderAssistantRoom room)
    {
        switch (room)
        {
            case SpiderAssistantRoom.StartRoomCeiling:
                return startRoomAnchor;

            // Every room other than StartRoomCeiling shares the main room anchor.
            default:
                return mainRoomAnchor;
        }
    }

    private void FacePlayerFlat(Transform spiderTransform)
    {
        if (spiderTransform == null)
            return;

        var playerState = FindFirstObjectByType<PlayerStateMachine>();
        if (playerState == null)
            return;

        Vector3 origin = spiderTransform.position;
        Vector3 targetPos = playerState.transform.position;

        // Zeroing y makes the spider turn only around the vertical axis. When the player is almost
        // directly below (horizontal distance under 0.01), the anchor's rotation is kept, because
        // LookRotation needs a non-zero direction.
        Vector3 dir = targetPos - origin;
        dir.y = 0f;

        if (dir.sqrMagnitude < 0.0001f)
            return;

        spiderTransform.rotation = Quaternion.LookRotation(dir, Vector3.up);
    }

    private bool StartSpiderDialogue(SpiderAssistantVisual visual)
    {
        if (DialogueRunner.Instance == null || visual == null)
            return false;

        DialogueNodeSO node = ChooseDialogueNode();
        if (node == null)
            return false;

        DialogueParticipantSource participant = visual.GetDialogueParticipant();
        var playerState = FindFirstObjectByType<PlayerStateMachine>();
        if (playerState == null)
            return false;

        StopReminderWhispers();
        activeSpiderDialogueNode = node;

        // Removing the handler before adding it keeps exactly one subscription, even when a
        // dialogue starts again before the last one has ended.
        DialogueRunner.Instance.OnDialogueEnded -= OnSpiderDialogueEnded;
        DialogueRunner.Instance.OnDialogueEnded += OnSpiderDialogueEnded;

        // The dialogue runs as a pushed player state with no camera point and no duration. The
        // camera is not returned to follow on exit.
        playerState.PushState(new PlayerDialogueState(
            playerState,
            cameraPoint: null,
            duration: 0f,
            startNode: node,
            participant: participant,
            returnCameraToFollowOnExit: false
        ));

        return true;
    }

    /// <summary>
    /// A special node is skipped if it is unassigned. When no special node applies, defaultNode is
    /// returned and may be null, which makes StartSpiderDialogue return false.
    /// </summary>
    private DialogueNodeSO ChooseDialogueNode()
    {
        if (!introDialoguePlayed && introNode != null)
        {
            introDialoguePlayed = true;
            return introNode;
        }

        if (firstDayCompleted && !afterFirstDayDialoguePlayed && afterFirstDayNode != null)
        {
            afterFirstDayDialoguePlayed = true;
            return afterFirstDayNode;
        }

        return defaultNode;
    }

    /// <summary>
    /// The handler removes itself, so it runs once per spider dialogue.
    /// </summary>
    private void OnSpiderDialogueEnded()
    {
        if (DialogueRunner.Instance != null)
            DialogueRunner.Instance.OnDialogueEnded -= OnSpiderDialogueEnded;

        bool becameFirstTime = !hasTalkedToSpiderAtLeastOnce;
        hasTalkedToSpiderAtLeastOnce = true;

        // Only the first finished conversation releases the visitor flow; later dialogues just
        // hide the spider.
        if (becameFirstTime && !initialVisitorFlowReleased)
        {
            initialVisitorFlowReleased = true;

            if (VisitorManager.Instance != null)
                VisitorManager.Instance.ReleaseInitialArrivalBlock(autoCallNextIfEligible: true);
        }

        activeSpiderDialogueNode = null;

        // The spider leaves with the animated hide rather than vanishing.
        if (activeRoom.HasValue)
            HideRoom(activeRoom.Value, instant: false);

        activeRoom = null;
    }

    private void HideRoom(SpiderAssistantRoom room, bool instant)
    {
        if (!roomSpiders.TryGetValue(room, out var visual) || visual == null)
            return;

        // Only one animated hide runs at a time, and a new hide of any room cancels the previous
        // one.
        if (hideRoutine != null)
            StopCoroutine(hideRoutine);

        if (instant)
        {
            visual.HideInstant();
            visual.gameObject.SetActive(false);
        }
        else
        {
            hideRoutine = StartCoroutine(HideRoutine(visual));
            hidingRoom = room;
        }
    }

    private IEnumerator HideRoutine(SpiderAssistantVisual visual)
    {
        if (visual != null)
            yield return visual.HideRoutine();

        if (visual != null)
            visual.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the loop only after the first exit whisper, before any conversation, with a UI
    /// assigned and no loop already running.
    /// </summary>
    private void StartReminderWhispersIfNeeded()
    {
        if (!firstExitWhisperPlayed)
            return;

        if (hasTalkedToSpiderAtLeastOnce)
            return;

        if (whisperUI == null)
            return;

        if (whisperReminderRoutine != null)
            return;

        whisperReminderRoutine = StartCoroutine(ReminderWhisperRoutine());
    }

    private void StopReminderWhispers()
    {
        if (whisperReminderRoutine != null)
        {
            StopCoroutine(whisperReminderRoutine);
            whisperReminderRoutine = null;
        }
    }

    /// <summary>
    /// With the default values, the first reminder comes 5 seconds after the start, then one
    /// follows every 7 to 12 seconds, with the interval picked at random each time. The loop clears
    /// its own handle once the player has talked.
    /// </summary>
    private IEnumerator ReminderWhisperRoutine()
    {
        yield return new WaitForSeconds(firstReminderDelay);

        while (!hasTalkedToSpiderAtLeastOnce)
        {
            // While a reveal runs or a spider is on screen, the whisper is skipped but the timer
            // keeps cycling.
            if (!revealInProgress && !activeRoom.HasValue)
            {
                string text = GetRandomReminderWhisper();
                if (!string.IsNullOrWhiteSpace(text) && whisperUI != null)
                    whisperUI.ShowWhisper(text, reminderWhisperDuration);
            }

            float nextWait = Random.Range(reminderIntervalRange.x, reminderIntervalRange.y);
            yield return new WaitForSeconds(nextWait);
        }

        whisperReminderRoutine = null;
    }

    private string GetRandomReminderWhisper()
    {
        // An empty or missing list returns an empty string, which the loop treats as nothing to
        // show.
        if (reminderWhispers == null || reminderWhispers.Count == 0)
            return string.Empty;

        int index = Random.Range(0, reminderWhispers.Count);
        return reminderWhispers[index];
    }
}
