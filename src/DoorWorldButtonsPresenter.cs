/*
 * Keeps the door's world buttons enabled or disabled to match the DoorController. While enabled,
 * it listens for the controller's state, open, close and peek events. On each one it recomputes
 * every button's interactability from the door state, the chain lock and whether a visitor is
 * present. A full refresh also runs on enable, so the buttons are correct before any event fires.
 */
using UnityEngine;

public class DoorWorldButtonsPresenter : MonoBehaviour
{
    [Header("References")]
    public DoorController doorController;

    [Header("Buttons")]
    public DoorWorldActionButton peekButton;
    public DoorWorldActionButton candleButton;
    public DoorWorldActionButton toggleChainButton;
    public DoorWorldActionButton openButton;
    public DoorWorldActionButton rejectButton;
    public DoorWorldActionButton trapButton;
    public DoorWorldActionButton daggerButton;

    private void Awake()
    {
        AutoAssign();
    }

    private void OnEnable()
    {
        // Resolved again here because the controller's events are subscribed right after.
        AutoAssign();

        if (doorController != null)
        {
            doorController.OnStateChanged += HandleStateChanged;
            doorController.OnDoorOpened += RefreshAll;
            doorController.OnDoorClosed += RefreshAll;
            doorController.OnVisitorPeeked += HandlePeeked;
        }

        RefreshAll();
    }

    private void OnDisable()
    {
        // Removes the same handlers, so a disabled presenter no longer receives the controller's
        // calls.
        if (doorController != null)
        {
            doorController.OnStateChanged -= HandleStateChanged;
            doorController.OnDoorOpened -= RefreshAll;
            doorController.OnDoorClosed -= RefreshAll;
            doorController.OnVisitorPeeked -= HandlePeeked;
        }
    }

    private void OnValidate()
    {
        AutoAssign();
    }

    /// <summary>
    /// Looks for the controller among the parents first, then anywhere in the scene; an assigned
    /// reference is left alone.
    /// </summary>
    private void AutoAssign()
    {
        if (doorController == null)
            doorController = GetComponentInParent<DoorController>();

        if (doorController == null)
            doorController = FindFirstObjectByType<DoorController>();
    }

    private void HandleStateChanged(DoorController.State state)
    {
        RefreshState(state);
    }

    private void HandlePeeked(VisitorData data)
    {
        RefreshAll();
    }

    private void RefreshAll()
    {
        if (doorController == null)
            return;

        RefreshState(doorController.CurrentState);
    }

    /// <summary>
    /// Ignores its VisitorData argument, so the parameterless refresh can also handle events that
    /// pass visitor data.
    /// </summary>
    private void RefreshAll(VisitorData _)
    {
        RefreshAll();
    }

    private void RefreshState(DoorController.State s)
    {
        if (doorController == null)
            return;

        VisitorData currentVisitorData = doorController.GetCurrentVisitorData();

        // Falls back to the actor's data when the controller reports none, so a visible visitor
        // still counts.
        if (currentVisitorData == null && doorController.CurrentVisitorActor != null)
            currentVisitorData = doorController.CurrentVisitorActor.data;

        bool hasVisitor =
            currentVisitorData != null ||
            doorController.CurrentVisitorActor != null;

        // Opening checks GetCurrentVisitorData directly, without the actor fallback. It also
        // requires that the door is not fully open and the chain is unlocked.
        bool hasAccessibleVisitor =
            s != DoorController.State.FullyOpen &&
            !doorController.IsChainLocked &&
            doorController.GetCurrentVisitorData() != null;

        bool isSpecialVisitor =
            currentVisitorData != null &&
            (currentVisitorData.isMerchant || currentVisitorData.isCardVendor);

        // Example: Ajar, chain unlocked, ordinary visitor. Peek, candle, open, reject and dagger
        // are enabled, while chain and trap stay off because the door is not Closed.
        if (peekButton != null)
            peekButton.SetInteractable(hasVisitor && s != DoorController.State.FullyOpen);

        if (candleButton != null)
            candleButton.SetInteractable(hasVisitor);

        if (toggleChainButton != null)
            toggleChainButton.SetInteractable(s == DoorController.State.Closed);

        if (openButton != null)
            openButton.SetInteractable(hasAccessibleVisitor && !isSpecialVisitor);

        if (rejectButton != null)
            rejectButton.SetInteractable(hasVisitor);

        if (trapButton != null)
            trapButton.SetInteractable(s == DoorController.State.Closed && hasVisitor);

        if (daggerButton != null)
            daggerButton.SetInteractable(s == DoorController.State.Ajar && hasVisitor);
    }
}
