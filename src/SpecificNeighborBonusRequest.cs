/*
 * Rewards a visitor seated next to a visitor with a given id. It walks the seat slot's neighbor
 * slots and asks the seating manager who sits in each one. It needs a context with both a seat
 * slot and a seating manager, and fails at the first missing piece.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "Visitor Requests/Specific Neighbor Bonus",
    fileName = "SpecificNeighborBonusRequest"
)]
public class SpecificNeighborBonusRequest : VisitorRequest
{
    [Header("Target visitor")]
    public string requiredNeighborVisitorId;

    [Header("Reward")]
    public float successBonus = 3f;
    public int cultistPoints = 3;

    public bool zeroRewardOnFailure = false;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.seatSlot == null || context.seatingManager == null)
            return Failure(zeroRewardOnFailure, "No seating context");

        if (string.IsNullOrWhiteSpace(requiredNeighborVisitorId))
            return Failure(zeroRewardOnFailure, "Required neighbor visitor id is empty");

        // A null or empty neighbor array fails early with its own message.
        SeatSlot[] neighbors = context.seatSlot.neighborSlots;
        if (neighbors == null || neighbors.Length == 0)
            return Failure(zeroRewardOnFailure, $"No neighbor slots found for {requiredNeighborVisitorId}");

        // Each neighbor slot is mapped to an index through SlotToIndex and then resolved to an
        // occupant id. Null slots, negative indices and blank ids are skipped, and the first
        // exact, case-sensitive id match succeeds.
        for (int i = 0; i < neighbors.Length; i++)
        {
            SeatSlot neighborSlot = neighbors[i];
            if (neighborSlot == null)
                continue;

            int neighborIndex = context.seatingManager.SlotToIndex(neighborSlot);
            if (neighborIndex < 0)
                continue;

            string occupantId = context.seatingManager.GetOccupantIdAt(neighborIndex);
            if (string.IsNullOrWhiteSpace(occupantId))
                continue;

            if (occupantId == requiredNeighborVisitorId)
            {
                return Success(
                    successBonus,
                    cultistPoints,
                    $"Seated next to {requiredNeighborVisitorId}: +{successBonus:0.##}",
                    $"Cult points: +{cultistPoints}"
                );
            }
        }

        return Failure(zeroRewardOnFailure, $"Was not seated next to {requiredNeighborVisitorId}");
    }
}
