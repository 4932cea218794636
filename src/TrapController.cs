/*
 * Drives a trap lever's three visuals and forwards activation requests to TrapManager. The lever
 * shows raised when the trap is unlocked and the door controller allows a trap for the current
 * visitor, and neutral otherwise. A successful capture shows the down visual for
 * downVisualDuration seconds, and during that time Update and event refreshes are held back.
 */
using System.Collections;
using UnityEngine;

public class TrapController : MonoBehaviour
{
    public enum LeverVisualState
    {
        RaisedReady,
        NeutralDisabled,
        DownTriggered
    }

    [Header("References")]
    public DoorController doorController;
    public TrapManager trapManager;

    [Header("Visuals")]
    public GameObject raisedVisual;
    public GameObject neutralVisual;
    public GameObject downVisual;

    [Header("Timing")]
    public float downVisualDuration = 2f;

    private Coroutine _fireRoutine;
    /// <summary>
    /// The field starts outside the enum so the first SetVisualState call always applies the
    /// visuals instead of returning early.
    /// </summary>
    private LeverVisualState _currentVisualState = (LeverVisualState)(-1);

    private void Awake()
    {
        // Missing references fall back to the first DoorController in the scene and to the
        // TrapManager singleton.
        if (doorController == null)
            doorController = FindFirstObjectByType<DoorController>();

        if (trapManager == null)
            trapManager = TrapManager.Instance;

        RefreshVisualImmediate();
    }

    private void OnEnable()
    {
        // Subscription happens only if the singleton exists when the component is enabled;
        // otherwise the polling in Update still keeps the visual in step.
        if (TrapManager.Instance != null)
        {
            TrapManager.Instance.OnTrapStateChanged += HandleTrapStateChanged;
            TrapManager.Instance.OnContractChanged += HandleTrapStateChanged;
        }
    }

    private void OnDisable()
    {
        if (TrapManager.Instance != null)
        {
            TrapManager.Instance.OnTrapStateChanged -= HandleTrapStateChanged;
            TrapManager.Instance.OnContractChanged -= HandleTrapStateChanged;
        }
    }

    private void Update()
    {
        // jeśli lever nie jest w trakcie animacji aktywacji,
        // zawsze wyrównujemy visual do aktualnego stanu
        if (_fireRoutine == null)
        {
            RefreshVisualImmediate();
        }
    }

    /// <summary>
    /// Returns true only when TrapManager accepts the visitor; a rejection refreshes the lever and
    /// returns false. A running fire routine is stopped before a new one starts, so repeated
    /// activations restart the down timer.
    /// </summary>
    public bool ActivateForVisitor(VisitorData visitor)
    {
        if (trapManager == null)
            trapManager = TrapManager.Instance;

        if (trapManager == null)
        {
            Debug.LogWarning("[Trap] TrapManager missing.");
            return false;
        }

        if (!trapManager.TryCaptureVisitor(visitor))
        {
            Debug.Log("[Trap] Capture rejected.");
            RefreshVisualImmediate();
            return false;
        }

        Debug.Log("[Trap] Activated for " + visitor?.displayName);

        if (_fireRoutine != null)
            StopCoroutine(_fireRoutine);

        _fireRoutine = StartCoroutine(FireRoutine());
        return true;
    }

    private IEnumerator FireRoutine()
    {
        SetVisualState(LeverVisualState.DownTriggered);

        yield return new WaitForSeconds(downVisualDuration);

        // The routine is cleared before refreshing so that Update and the event handler resume
        // updating the lever.
        _fireRoutine = null;
        RefreshVisualImmediate();
    }

    private void HandleTrapStateChanged()
    {
        if (_fireRoutine == null)
            RefreshVisualImmediate();
    }

    private void RefreshVisualImmediate()
    {
        bool available =
            trapManager != null &&
            trapManager.IsTrapUnlocked() &&
            doorController != null &&
            doorController.CanActivateTrapForCurrentVisitor();

        SetVisualState(available ? LeverVisualState.RaisedReady : LeverVisualState.NeutralDisabled);
    }

    private void SetVisualState(LeverVisualState state)
    {
        // Skipping unchanged states keeps the per-frame refresh from toggling the GameObjects
        // every frame.
        if (_currentVisualState == state)
            return;

        _currentVisualState = state;

        if (raisedVisual != null)
            raisedVisual.SetActive(state == LeverVisualState.RaisedReady);

        if (neutralVisual != null)
            neutralVisual.SetActive(state == LeverVisualState.NeutralDisabled);

        if (downVisual != null)
            downVisual.SetActive(state == LeverVisualState.DownTriggered);
    }
}
