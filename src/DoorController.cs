using System;
using UnityEngine;

/// <summary>
/// The hall's front door. It holds the visitor VisitorManager sends (base data, so the visuals and
/// the actor pick the cultist form themselves), the door state, the chain and the visitor let in but
/// not yet seated, and drives DoorVisualController. One visitor at a time: the visit ends when the
/// visitor is seated, rejected or trapped, and OnDoorClosed then tells everyone the door is free.
/// </summary>
public class DoorController : MonoBehaviour
{
    public enum State
    {
        Closed,
        Ajar,
        FullyOpen
    }

    [Header("Camera points")]
    public Transform interactionCameraPoint;
    public Transform grilleCameraPoint;

    [Header("Visuals")]
    public DoorVisualController doorVisuals;
    [Tooltip("Actor used for a visitor whose data has no actor prefab.")]
    public GameObject fallbackActorPrefab;

    [Header("Trade panels")]
    public ShopUIController shopUI;
    public CardVendorUIController cardVendorUI;
    public FixerMerchantUIController fixerUI;

    public event Action<State> OnStateChanged;
    /// <summary>
    /// The door opened fully for this visitor, who is now inside waiting for a seat.
    /// </summary>
    public event Action<VisitorData> OnDoorOpened;
    /// <summary>
    /// The door is shut and the visit is over: the door is free for the next visitor.
    /// </summary>
    public event Action OnDoorClosed;
    public event Action<VisitorData> OnVisitorPeeked;

    private State _state = State.Closed;
    private VisitorData _visitor;
    private bool _chainLocked = true;
    private bool _grilleInspection;
    private CursorLockMode _tradeCursorLock;
    private bool _tradeCursorVisible;

    public State CurrentState => _state;
    public bool IsChainLocked => _chainLocked;

    /// <summary>
    /// The visitor let in and not yet seated. Its data is no longer the door's.
    /// </summary>
    public VisitorActor CurrentVisitorActor { get; private set; }

    /// <summary>
    /// No one at the door and no one let in waiting for a seat.
    /// </summary>
    public bool IsFree => _visitor == null && CurrentVisitorActor == null;

    /// <summary>
    /// The base data of the visitor behind the door, or null when no one waits outside (also after
    /// the visitor was let in: CurrentVisitorActor holds it then).
    /// </summary>
    public VisitorData GetCurrentVisitorData()
    {
        return _visitor;
    }

    /// <summary>
    /// A new visitor knocks at the free (so closed) door. The door is reset for them: chain on, no
    /// grille view.
    /// </summary>
    public void ReceiveVisitor(VisitorData visitor)
    {
        _visitor = visitor;
        _chainLocked = true;
        _grilleInspection = false;

        if (doorVisuals != null)
        {
            doorVisuals.BindVisitor(visitor);
            doorVisuals.SetChainLocked(true);
        }

        // Every visit ends by closing the door, so it is already Closed here.
        OnStateChanged?.Invoke(_state);
        Debug.Log("[DoorController] Visitor at the door: " + visitor.displayName);
    }

    /// <summary>
    /// Closed opens a crack on the chain (or wider when it is off) and shows the visitor; Ajar closes
    /// again. Needs a visitor outside.
    /// </summary>
    public void TogglePeek()
    {
        if (_visitor == null)
            return;

        if (_state == State.Closed)
        {
            ApplyState(State.Ajar);
            Debug.Log("[DoorController] Peeking at " + _visitor.displayName);
            OnVisitorPeeked?.Invoke(_visitor);
        }
        else
        {
            ApplyState(State.Closed);
        }
    }

    /// <summary>
    /// The chain is put on or taken off only while the door is closed.
    /// </summary>
    public bool ToggleChain()
    {
        if (_state != State.Closed)
            return false;

        _chainLocked = !_chainLocked;

        if (doorVisuals != null)
            doorVisuals.SetChainLocked(_chainLocked);

        Debug.Log("[DoorController] Chain " + (_chainLocked ? "locked" : "unlocked"));
        OnStateChanged?.Invoke(_state);
        return true;
    }

    /// <summary>
    /// Opens the door fully and lets the visitor in: the door's actor is promoted and handed over to
    /// the door as CurrentVisitorActor, Accepted, until it is seated. Refused with the chain on, for
    /// traders, and when no actor can be built.
    /// </summary>
    public bool LetInCurrentVisitor()
    {
        if (_visitor == null)
            return false;

        if (_chainLocked)
        {
            Debug.Log("[DoorController] The chain is on; the door cannot open fully.");
            return false;
        }

        if (_visitor.isMerchant || _visitor.isCardVendor || _visitor.isFixerMerchant)
        {
            Debug.Log("[DoorController] " + _visitor.displayName + " trades at the door and does not come in.");
            return false;
        }

        VisitorActor actor = doorVisuals != null ? doorVisuals.PromoteToAcceptedActor(fallbackActorPrefab) : null;
        if (actor == null)
        {
            Debug.LogWarning("[DoorController] No actor for " + _visitor.displayName + "; the visitor cannot come in.");
            return false;
        }

        // Ownership passes to the door; the visuals forget this visitor.
        doorVisuals.DetachAcceptedActor();
        actor.state = VisitorActor.ActorState.Accepted;
        CurrentVisitorActor = actor;

        VisitorData letIn = _visitor;
        _visitor = null;

        ApplyState(State.FullyOpen);
        Debug.Log("[DoorController] Let in " + letIn.displayName);
        OnDoorOpened?.Invoke(letIn);
        return true;
    }

    /// <summary>
    /// Called once SeatingManager has seated CurrentVisitorActor: the door lets go of it and closes.
    /// </summary>
    public void CompleteSeating()
    {
        CurrentVisitorActor = null;
        EndVisit(true);
    }

    /// <summary>
    /// The visitor leaves (rejected, or taken by the trap): whoever is outside or let in unseated is
    /// removed, the door closes and the next visitor can come.
    /// </summary>
    public bool DismissCurrentVisitor(string reason)
    {
        if (IsFree)
            return false;

        VisitorData leaving = _visitor != null ? _visitor : CurrentVisitorActor.BaseData;
        RemoveVisitorObjects();
        Debug.Log("[DoorController] " + leaving.displayName + " " + reason + ".");
        EndVisit(true);
        return true;
    }

    /// <summary>
    /// End of day: the door is emptied and closed without announcing a finished visit.
    /// </summary>
    public void ClearCurrentVisitor()
    {
        if (IsFree && _state == State.Closed)
            return;

        RemoveVisitorObjects();
        EndVisit(false);
    }

    private void RemoveVisitorObjects()
    {
        if (doorVisuals != null)
            doorVisuals.ClearVisitor(true);

        if (CurrentVisitorActor != null)
        {
            Destroy(CurrentVisitorActor.gameObject);
            CurrentVisitorActor = null;
        }

        _visitor = null;
        _grilleInspection = false;
    }

    private void EndVisit(bool announce)
    {
        if (_state != State.Closed)
            ApplyState(State.Closed);
        else
            OnStateChanged?.Invoke(_state);

        if (announce)
            OnDoorClosed?.Invoke();
    }

    /// <summary>
    /// The visuals are updated before the event, so listeners find the actor already shown.
    /// </summary>
    private void ApplyState(State newState)
    {
        _state = newState;

        if (doorVisuals != null)
        {
            doorVisuals.SetDoorState(newState, _visitor, fallbackActorPrefab);
            doorVisuals.AnimateDoorTo(GetAngle(newState));
        }

        OnStateChanged?.Invoke(newState);
    }

    private float GetAngle(State state)
    {
        switch (state)
        {
            case State.Ajar:
                return doorVisuals.peekAngle;
            case State.FullyOpen:
                return doorVisuals.openAngle;
            default:
                return doorVisuals.closedAngle;
        }
    }

    /// <summary>
    /// Turning it on again while it is already on is the return from a dialogue held at the grille,
    /// so the grille actor is shown again.
    /// </summary>
    public void SetGrilleInspection(bool enabled)
    {
        bool wasOn = _grilleInspection;
        _grilleInspection = enabled;

        if (doorVisuals == null)
            return;

        if (enabled && wasOn)
            doorVisuals.ShowGrilleActorAfterDialogue(fallbackActorPrefab);
        else
            doorVisuals.SetGrilleInspection(enabled, _visitor, fallbackActorPrefab);
    }

    /// <summary>
    /// The actor shown at the door (grille or peek), else the visitor let in.
    /// </summary>
    public DialogueParticipantSource GetCurrentDialogueParticipant()
    {
        DialogueParticipantSource participant = doorVisuals != null ? doorVisuals.GetCurrentDialogueParticipant() : null;

        if (participant == null && CurrentVisitorActor != null)
            participant = CurrentVisitorActor.GetComponentInChildren<DialogueParticipantSource>(true);

        return participant;
    }

    public bool TryConsumeDoorFirstEncounterDialogueNode(out DialogueNodeSO node)
    {
        node = null;
        DialogueParticipantSource participant = GetCurrentDialogueParticipant();
        return participant != null && participant.TryConsumeDoorFirstEncounterDialogueNode(out node);
    }

    /// <summary>
    /// Only a visitor still outside a closed door can be trapped, and only one the TrapManager
    /// accepts (trap unlocked, not full, no trader, no flyer, not taken before).
    /// </summary>
    public bool CanActivateTrapForCurrentVisitor()
    {
        if (_visitor == null || _state != State.Closed)
            return false;

        return TrapManager.Instance != null && TrapManager.Instance.CanAcceptVisitor(_visitor);
    }

    /// <summary>
    /// Opens the trade panel of the trader at the door: the shop for a merchant, the card panel for
    /// a card vendor, the upgrades for a fixer. Closing the panel hands the door back: the visit goes
    /// on.
    /// </summary>
    public void OpenShopForCurrentMerchant()
    {
        VisitorData data = _visitor;
        if (data == null)
        {
            Debug.LogWarning("[DoorController] No visitor at the door to trade with.");
            return;
        }

        if (data.isMerchant)
            shopUI.OpenForMerchant(data, HandleTradePanelClosed);
        else if (data.isCardVendor)
            cardVendorUI.ShowForVendor(data, HandleTradePanelClosed);
        else if (data.isFixerMerchant)
            fixerUI.OpenForFixer(data, HandleTradePanelClosed);
        else
        {
            Debug.Log("[DoorController] " + data.displayName + " has nothing to sell.");
            return;
        }

        // A trade panel needs the pointer: it is freed while the panel is open and given back on close.
        _tradeCursorLock = Cursor.lockState;
        _tradeCursorVisible = Cursor.visible;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        Debug.Log("[DoorController] Trading with " + data.displayName);
    }

    /// <summary>
    /// The trader stays at the door; the door's buttons are refreshed for the visit to go on.
    /// </summary>
    private void HandleTradePanelClosed()
    {
        Debug.Log("[DoorController] Trade panel closed.");
        Cursor.lockState = _tradeCursorLock;
        Cursor.visible = _tradeCursorVisible;
        OnStateChanged?.Invoke(_state);
    }
}
