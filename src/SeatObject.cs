using UnityEngine;

/// <summary>
/// The seat object standing in a SeatSlot: its SeatData (name, icon, comfort) and who sits on it.
/// SeatingManager seats a visitor on it and frees it again.
/// </summary>
public class SeatObject : MonoBehaviour
{
    [Header("Data")]
    public SeatData data;

    [Header("Sitting")]
    [Tooltip("Where a seated visitor is placed. When empty, the seat itself.")]
    public Transform sitPoint;

    /// <summary>
    /// The seated visitor's id; null while the seat is free.
    /// </summary>
    public string occupantId { get; private set; }

    public bool IsOccupied => occupantId != null;

    public void Occupy(string visitorId)
    {
        occupantId = visitorId;
    }

    public void Vacate()
    {
        occupantId = null;
    }
}
