/*
 * Runs a hold-to-confirm interaction that starts a ritual once the interact input has been held
 * near the stand long enough. Interact arms the hold only if RitualManager allows a ritual and the
 * input is already down. Update then re-checks input, distance and ritual availability every
 * frame, cancels on any failure, and advances a timer that drives an optional fill image. When the
 * timer reaches holdDuration, CompleteHold resets the state and performs the ritual, after a
 * screen fade-out if a ScreenFader exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RitualStand : MonoBehaviour, IInteractable
{
    [Header("Prompt")]
    public string promptText = "Hold to start ritual";

    [Header("Hold")]
    [SerializeField] private float holdDuration = 1.50f;
    /// <summary>
    /// This is the world-space distance between the player and the stand, checked every frame;
    /// going past it cancels the hold.
    /// </summary>
    [SerializeField] private float maxDistanceFromStand = 2.25f;

    [Header("Progress UI (optional)")]
    [SerializeField] public CanvasGroup progressCanvasGroup;
    [SerializeField] public Image progressFillImage;

    /// <summary>
    /// This is set only while a hold is active; Update reads its position for the distance check
    /// and cancels the hold if it becomes null.
    /// </summary>
    private PlayerStateMachine currentPlayer;
    private bool isHolding;
    private float holdTimer;

    private void Awake()
    {
        SetProgressVisible(false);
        SetProgress(0f);
    }

    private void OnDisable()
    {
        // Disabling the stand mid-hold clears the timer and hides the progress bar, so a
        // re-enabled stand starts from zero.
        CancelHold();
    }

    private void Update()
    {
        if (!isHolding)
            return;

        if (currentPlayer == null)
        {
            CancelHold();
            return;
        }

        if (PlayerInputReader.Instance == null)
        {
            CancelHold();
            return;
        }

        if (!PlayerInputReader.Instance.IsInteractHeld)
        {
            CancelHold();
            return;
        }

        float distance = Vector3.Distance(currentPlayer.transform.position, transform.position);
        if (distance > maxDistanceFromStand)
        {
            Debug.Log("[RitualStand] Hold canceled: player moved too far.");
            CancelHold();
            return;
        }

        if (RitualManager.Instance == null)
        {
            Debug.LogWarning("[RitualStand] No RitualManager.");
            CancelHold();
            return;
        }

        // Availability is checked again every frame, so a ritual that becomes blocked during the
        // hold cancels it instead of completing.
        if (!RitualManager.Instance.CanStartRitual(out string reason))
        {
            Debug.Log($"[RitualStand] Hold canceled: {reason}");
            CancelHold();
            return;
        }

        // With the default holdDuration of 1.5, 0.75 s of held time gives a fill of 0.5, and
        // completion fires on the frame the total reaches 1.5.
        holdTimer += Time.deltaTime;
        SetProgress(holdTimer / holdDuration);

        if (holdTimer >= holdDuration)
        {
            CompleteHold();
        }
    }

    public void Interact(PlayerStateMachine player)
    {
        // One-shot call made by your player controller on E/GameInput engage.

        if (player == null)
            return;

        if (RitualManager.Instance == null)
        {
            Debug.LogWarning("[RitualStand] No RitualManager");
            return;
        }

        if (!RitualManager.Instance.CanStartRitual(out string reason))
        {
            Debug.Log($"[RitualStand] Ritual blocked: {reason}");
            return;
        }

        if (PlayerInputReader.Instance == null)
        {
            Debug.LogWarning("[RitualStand] No PlayerInputReader");
            return;
        }

        // Wait until the interact binding is pressed and held.
        // Because Interact(...) is called once per engage, if the key wasn't pressed yet,
        // we just return here. Update() will not have anything to do until
        // the system calls Interact(...) again on next engage while the key is down.
        if (!PlayerInputReader.Instance.IsInteractHeld)
            return;

        // Engaging again while a hold is already running is ignored, so the timer is not reset.
        if (isHolding)
            return;

        currentPlayer = player;
        isHolding = true;
        holdTimer = 0f;

        SetProgress(0f);
        SetProgressVisible(true);

        Debug.Log("[RitualStand] Ritual hold started.");
    }

    private void CompleteHold()
    {
        Debug.Log("[RitualStand] Ritual hold complete.");

        // Clearing isHolding first means Update stops calling CompleteHold on later frames while
        // the fade runs.
        isHolding = false;
        SetProgressVisible(false);
        SetProgress(0f);

        // Fire fade-out then ritual. If no fader — just do ritual instantly.
        if (ScreenFader.Instance != null)
        {
            // The fade lasts 0.35 s before the ritual runs, and the screen is left faded out
            // afterwards.
            StartCoroutine(CompleteHoldRoutine());
        }
        else
        {
            RitualManager.Instance.TryPerformRitual();
        }

        currentPlayer = null;
        holdTimer = 0f;
    }

    private IEnumerator CompleteHoldRoutine()
    {
        yield return ScreenFader.Instance.FadeOutRoutine(0.35f);
        RitualManager.Instance.TryPerformRitual();
        // do NOT fade back — win screen takes over
    }

    private void CancelHold()
    {
        if (!isHolding && holdTimer <= 0f)
            return;

        isHolding = false;
        holdTimer = 0f;
        currentPlayer = null;

        SetProgress(0f);
        SetProgressVisible(false);
    }

    private void SetProgress(float normalized)
    {
        // Clamping lets callers pass any ratio, such as a last-frame timer slightly past
        // holdDuration.
        normalized = Mathf.Clamp01(normalized);

        if (progressFillImage != null)
            progressFillImage.fillAmount = normalized;
    }

    private void SetProgressVisible(bool visible)
    {
        if (progressCanvasGroup == null)
            return;

        progressCanvasGroup.alpha = visible ? 1f : 0f;
        // The bar is display-only: even when visible, it never takes clicks or focus.
        progressCanvasGroup.interactable = false;
        progressCanvasGroup.blocksRaycasts = false;
    }
}
