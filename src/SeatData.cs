/*
 * Seat type asset holding an id, display info, a Chair or Bench category, and a comfort value that
 * the Inspector limits to 0–1.
 */
using UnityEngine;

public enum SeatCategory
{
    Chair,
    Bench
}

[CreateAssetMenu(menuName = "Seating/SeatData", fileName = "NewSeatData")]
public class SeatData : ScriptableObject
{
    public string seatId;
    public string displayName;
    public Sprite icon;

    [TextArea]
    public string description;

    public SeatCategory category = SeatCategory.Chair;

    [Range(0f, 1f)]
    public float comfort = 0.5f;
}
