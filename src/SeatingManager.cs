using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton holding the hall's seat slots and who sits where. A slot's index is its place in
/// slots, and assignments holds one entry per slot in the same order. DoorUI seats the visitor
/// taken from the door with SeatVisitor; the day's end frees every seat again.
/// </summary>
public class SeatingManager : MonoBehaviour
{
    public static SeatingManager Instance { get; private set; }

    [Header("Slots")]
    [Tooltip("The hall's seat slots. A slot's index is its place in this list.")]
    [SerializeField] private List<SeatSlot> slots = new List<SeatSlot>();

    [Header("Runtime")]
    public List<SeatAssignment> assignments = new List<SeatAssignment>();

    // The actor sitting in each occupied slot, by slot index.
    private readonly Dictionary<int, VisitorActor> seatedActors = new Dictionary<int, VisitorActor>();

    private void Awake()
    {
        // A later duplicate destroys its whole GameObject and keeps the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        assignments.Clear();
        for (int i = 0; i < slots.Count; i++)
            assignments.Add(new SeatAssignment { slotIndex = i });
    }

    /// <summary>
    /// Null for an index outside the slot list.
    /// </summary>
    public SeatSlot GetSlotByIndex(int index)
    {
        if (index < 0 || index >= slots.Count)
            return null;

        return slots[index];
    }

    /// <summary>
    /// -1 for a null slot or one this manager does not hold.
    /// </summary>
    public int SlotToIndex(SeatSlot slot)
    {
        return slots.IndexOf(slot);
    }

    /// <summary>
    /// The occupant's visitor id, or an empty string for a free seat or an unknown index.
    /// </summary>
    public string GetOccupantIdAt(int index)
    {
        SeatAssignment assignment = GetAssignment(index);
        if (assignment == null || !assignment.occupied)
            return string.Empty;

        return assignment.occupantId;
    }

    /// <summary>
    /// Counts the slot's listed neighbours whose seat is occupied. A null slot, or neighbours this
    /// manager does not hold, count 0.
    /// </summary>
    public int CountOccupiedNeighbors(SeatSlot slot)
    {
        if (slot == null)
            return 0;

        int count = 0;
        for (int i = 0; i < slot.neighborSlots.Length; i++)
        {
            SeatAssignment assignment = GetAssignment(SlotToIndex(slot.neighborSlots[i]));
            if (assignment != null && assignment.occupied)
                count++;
        }

        return count;
    }

    /// <summary>
    /// The back row is every slot of this hall that is not in the front row.
    /// </summary>
    public bool IsBackRowSlot(SeatSlot slot)
    {
        return SlotToIndex(slot) >= 0 && !slot.isFrontRow;
    }

    /// <summary>
    /// Seats the actor on the free seat of slot slotIndex (DoorUI.CanUseSeatSlot has checked it): it
    /// is parented to the seat's sit point, set Seated, and the slot's assignment and seat record its
    /// visitor id. Its body stays kinematic, as the door made it.
    /// </summary>
    public void SeatVisitor(VisitorActor actor, int slotIndex)
    {
        SeatObject seat = slots[slotIndex].placedSeat;
        Transform sitPoint = seat.sitPoint != null ? seat.sitPoint : seat.transform;
        actor.transform.SetParent(sitPoint, false);
        actor.transform.localPosition = Vector3.zero;
        actor.transform.localRotation = Quaternion.identity;

        // The door showed the actor as a visual only; seated, its body can be looked at and talked to.
        if (actor.actorCollider != null)
            actor.actorCollider.enabled = true;

        actor.state = VisitorActor.ActorState.Seated;

        string visitorId = actor.data.visitorId;
        assignments[slotIndex].occupied = true;
        assignments[slotIndex].occupantId = visitorId;
        seat.Occupy(visitorId);
        seatedActors[slotIndex] = actor;

        Debug.Log($"[SeatingManager] Seated {visitorId} on slot {slotIndex} ({seat.name}).");
    }

    /// <summary>
    /// Ends the day's seating: the seated actors are destroyed, and every seat and assignment is
    /// free again.
    /// </summary>
    public void ClearAllOccupiedSeats()
    {
        int cleared = 0;

        for (int i = 0; i < assignments.Count; i++)
        {
            SeatAssignment assignment = assignments[i];
            if (assignment.occupied)
                cleared++;

            assignment.occupied = false;
            assignment.occupantId = null;
        }

        foreach (VisitorActor actor in seatedActors.Values)
        {
            if (actor != null)
                Destroy(actor.gameObject);
        }

        seatedActors.Clear();

        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] != null && slots[i].placedSeat != null)
                slots[i].placedSeat.Vacate();
        }

        Debug.Log($"[SeatingManager] Cleared {cleared} occupied seats.");
    }

    private SeatAssignment GetAssignment(int index)
    {
        if (index < 0 || index >= assignments.Count)
            return null;

        return assignments[index];
    }
}
