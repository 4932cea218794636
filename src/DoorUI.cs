using TMPro;
using UnityEngine;

/// <summary>
/// The door panel (a world-space canvas) and the target of the door's world buttons. It shows who
/// is at the door and what the last action found, lights the candle, checks blood with the dagger,
/// springs the trap, and seats the visitor let in through the seat buttons.
/// </summary>
public class DoorUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DoorDaggerInspectVisual daggerVisual;
    [SerializeField] private TrapController trapController;

    [Header("Texts")]
    public TextMeshProUGUI visitorNameText;
    public TextMeshProUGUI statusText;

    [Header("Candle")]
    public GameObject candleLight;

    [Header("Seating")]
    [Tooltip("Shown while a visitor let in waits for a seat.")]
    public GameObject seatPanel;

    private DoorController door;
    private DoorSeatButtonUI[] seatButtons;
    private bool candleLit;
    private VisitorData statusVisitor;

    /// <summary>
    /// Called on every door interaction; it is safe to call again with the same door.
    /// </summary>
    public void Initialize(DoorController controller)
    {
        if (door != controller)
        {
            Unsubscribe();
            door = controller;
            door.OnStateChanged += HandleStateChanged;
            door.OnDoorOpened += HandleVisitorEvent;
            door.OnDoorClosed += Refresh;
            door.OnVisitorPeeked += HandleVisitorEvent;
        }

        if (daggerVisual == null)
            daggerVisual = FindFirstObjectByType<DoorDaggerInspectVisual>();

        seatButtons = GetComponentsInChildren<DoorSeatButtonUI>(true);
        foreach (DoorSeatButtonUI seatButton in seatButtons)
            seatButton.Initialize(this);

        if (candleLight != null)
            candleLight.SetActive(candleLit);
    }

    private void Unsubscribe()
    {
        if (door == null)
            return;

        door.OnStateChanged -= HandleStateChanged;
        door.OnDoorOpened -= HandleVisitorEvent;
        door.OnDoorClosed -= Refresh;
        door.OnVisitorPeeked -= HandleVisitorEvent;
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }

    private void HandleStateChanged(DoorController.State state)
    {
        Refresh();
    }

    private void HandleVisitorEvent(VisitorData data)
    {
        Refresh();
    }

    /// <summary>
    /// Redraws the visitor line and every seat button. A new visitor at the door starts with an
    /// empty status line.
    /// </summary>
    public void Refresh()
    {
        VisitorData visitor = door.GetCurrentVisitorData();
        if (visitor != null && visitor != statusVisitor)
            SetStatus("");
        statusVisitor = visitor;

        if (visitorNameText != null)
            visitorNameText.text = DescribeVisitor();

        foreach (DoorSeatButtonUI seatButton in seatButtons)
            seatButton.RefreshVisual();
    }

    /// <summary>
    /// Shows the seat choice at once when a visitor let in is still waiting for a seat, and hides it
    /// otherwise.
    /// </summary>
    public void ForceShowPending()
    {
        VisitorActor waiting = door.CurrentVisitorActor;

        if (seatPanel != null)
            seatPanel.SetActive(waiting != null);

        if (waiting != null)
            SetStatus("Choose a seat for " + waiting.data.displayName + ".");
    }

    /// <summary>
    /// Behind the closed door the visitor is only a knock; once the door opens their (current) name
    /// shows.
    /// </summary>
    private string DescribeVisitor()
    {
        if (door.CurrentVisitorActor != null)
            return door.CurrentVisitorActor.data.displayName;

        VisitorData data = door.GetCurrentVisitorData();
        if (data == null)
            return "No one at the door";

        if (door.CurrentState == DoorController.State.Closed)
            return "Someone is knocking";

        VisitorData shown = VisitorProgressManager.Instance != null ? VisitorProgressManager.Instance.GetEffectiveData(data) : data;
        return shown.displayName;
    }

    private void SetStatus(string text)
    {
        if (statusText != null)
            statusText.text = text;
    }

    public void World_OnPeek()
    {
        door.TogglePeek();
        Refresh();
    }

    /// <summary>
    /// Lights the candle by the door, or puts it out.
    /// </summary>
    public void World_OnCandle()
    {
        if (door.IsFree)
            return;

        candleLit = !candleLit;

        if (candleLight != null)
            candleLight.SetActive(candleLit);

        Debug.Log("[DoorUI] Candle " + (candleLit ? "lit" : "put out"));
    }

    public void World_OnToggleChain()
    {
        if (door.ToggleChain())
            SetStatus(door.IsChainLocked ? "The chain is on." : "The chain is off.");
    }

    /// <summary>
    /// The visitor is let in and waits for a seat. A fixer does not come in: opening to them opens
    /// their offers instead.
    /// </summary>
    public void World_OnOpen()
    {
        VisitorData data = door.GetCurrentVisitorData();
        if (data != null && data.isFixerMerchant && !door.IsChainLocked)
        {
            door.OpenShopForCurrentMerchant();
            return;
        }

        if (!door.LetInCurrentVisitor())
        {
            if (data != null && door.IsChainLocked)
                SetStatus("Take the chain off first.");
            return;
        }

        Refresh();
        ForceShowPending();
    }

    public void World_OnReject()
    {
        if (door.DismissCurrentVisitor("was sent away"))
        {
            SetStatus("The visitor was sent away.");
            ForceShowPending();
        }
    }

    /// <summary>
    /// Springs the trap (through its lever) on the visitor outside the closed door.
    /// </summary>
    public void World_OnTrap()
    {
        if (!door.CanActivateTrapForCurrentVisitor())
        {
            Debug.Log("[DoorUI] The trap cannot take this visitor.");
            SetStatus("The trap cannot take this visitor.");
            return;
        }

        VisitorData visitor = door.GetCurrentVisitorData();
        trapController.ActivateForVisitor(visitor);
        door.DismissCurrentVisitor("was taken by the trap");
        SetStatus(visitor.displayName + " was taken by the trap.");
    }

    /// <summary>
    /// While peeking, the dagger draws the visitor's blood and shows its colour.
    /// </summary>
    public void World_OnDagger()
    {
        if (door.CurrentState != DoorController.State.Ajar)
            return;

        VisitorData visitor = door.GetCurrentVisitorData();
        if (visitor == null)
            return;

        if (daggerVisual != null)
            daggerVisual.Play(visitor.bloodType);

        Debug.Log("[DoorUI] Dagger check: " + visitor.displayName + " bleeds " + visitor.bloodType);
        SetStatus("Blood: " + visitor.bloodType);
    }

    /// <summary>
    /// Pulling the main handle opens the door, by the same rules as the Open button.
    /// </summary>
    public void World_OnMainDoorHandle()
    {
        World_OnOpen();
    }

    /// <summary>
    /// Seats the visitor let in on the slot's seat; the door then lets go of them and closes.
    /// </summary>
    public bool TrySeatCurrentVisitorIntoSlot(SeatSlot slot)
    {
        if (!CanUseSeatSlot(slot))
        {
            Debug.Log("[DoorUI] That seat cannot be used now.");
            return false;
        }

        VisitorActor actor = door.CurrentVisitorActor;
        int slotIndex = SeatingManager.Instance.SlotToIndex(slot);
        SeatingManager.Instance.SeatVisitor(actor, slotIndex);
        Debug.Log("[DoorUI] Seated " + actor.data.displayName + " in slot " + slotIndex);
        door.CompleteSeating();
        SetStatus(actor.data.displayName + " takes a seat.");
        Refresh();
        ForceShowPending();
        return true;
    }

    /// <summary>
    /// A slot can take the visitor when someone let in waits for a seat and the slot has a free seat
    /// the SeatingManager knows.
    /// </summary>
    public bool CanUseSeatSlot(SeatSlot slot)
    {
        if (slot.placedSeat == null || slot.placedSeat.IsOccupied || door.CurrentVisitorActor == null)
            return false;

        return SeatingManager.Instance.SlotToIndex(slot) >= 0;
    }
}
