/*
 * Pays a gold-only bonus when the context reports zero occupied neighbors, and fails when there is
 * a neighbor or no context.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "Visitor Requests/No Neighbors Bonus",
    fileName = "NoNeighborsBonusRequest"
)]
public class NoNeighborsBonusRequest : VisitorRequest
{
    public float successBonus = 2f;
    public bool zeroRewardOnFailure = true;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null)
            return Failure(zeroRewardOnFailure, "No seating context");

        // Any count other than exactly zero fails, negative values included.
        if (context.OccupiedNeighborCount == 0)
        {
            return Success(successBonus, 0, $"No neighbors: +{successBonus:0.##}");
        }

        return Failure(zeroRewardOnFailure, "Had neighbors");
    }
}
