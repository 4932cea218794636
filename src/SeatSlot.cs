using UnityEngine;

/// <summary>
/// One place in the hall where a seat can stand. SeatingManager holds the hall's slots in order;
/// a slot's place there is the slot index that assignments and requests use.
/// </summary>
public class SeatSlot : MonoBehaviour
{
    [Header("Slot")]
    public string slotId;
    public bool isFrontRow;

    [Header("Seat")]
    [Tooltip("The seat standing in this slot. Empty when no seat is placed.")]
    public SeatObject placedSeat;

    [Header("Neighbours")]
    [Tooltip("The slots directly next to this one.")]
    public SeatSlot[] neighborSlots = new SeatSlot[0];
}
