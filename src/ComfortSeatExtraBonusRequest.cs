/*
 * Turns the visitor's seat comfort into an extra gold bonus and a capped number of cultist points,
 * and fails when comfort is below a threshold.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "Visitor Requests/Comfort Seat Extra Bonus",
    fileName = "ComfortSeatExtraBonusRequest"
)]
public class ComfortSeatExtraBonusRequest : VisitorRequest
{
    [Header("Seat comfort")]
    public float minimumRequiredComfort = 0.1f;

    [Header("Gold bonus")]
    public float bonusMultiplierFromSeatComfort = 1f;

    [Header("Cultist points")]
    public float cultPointsMultiplierFromSeatComfort = 1f;
    public int maxCultistPoints = 2;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null)
            return Failure(false, "No seating context");

        // A missing seatData counts as zero comfort, which fails the threshold check below
        // whenever minimumRequiredComfort is positive, as with the default of 0.1.
        float comfort = context.seatData != null ? context.seatData.comfort : 0f;

        if (comfort < minimumRequiredComfort)
            return Failure(false, "Seat was not comfortable enough");

        float bonus = comfort * bonusMultiplierFromSeatComfort;
        // Example with both multipliers at 1: comfort 1.6 gives a bonus of 1.6 and RoundToInt(1.6)
        // = 2 points, while comfort 3.2 gives 3 points, which the default cap cuts to 2.
        int cultPoints = Mathf.RoundToInt(comfort * cultPointsMultiplierFromSeatComfort);

        // A cap of zero or less disables the limit.
        if (maxCultistPoints > 0)
            cultPoints = Mathf.Min(cultPoints, maxCultistPoints);

        return Success(
            bonus,
            cultPoints,
            $"Extra comfort bonus: +{bonus:0.##}",
            $"Cult points: +{cultPoints}"
        );
    }
}
