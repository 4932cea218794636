/*
 * Rewards long battles in steps. Each full turnsPerStep turns adds one step, up to maxSteps, and
 * each step pays bonusPerStep gold and cultistPointsPerStep points.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "Visitor Requests/Long Battle Turn Bonus",
    fileName = "LongBattleTurnBonusRequest"
)]
public class LongBattleTurnBonusRequest : VisitorRequest
{
    [Header("Progression")]
    public int turnsPerStep = 2;
    public int maxSteps = 4;

    [Header("Reward per step")]
    public float bonusPerStep = 1f;
    public int cultistPointsPerStep = 1;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.battleReport == null)
            return Failure(false, "No battle context");

        int turns = Mathf.Max(0, context.battleReport.turnsTaken);

        // A zero or negative step size is replaced by 1, so the division below cannot divide by
        // zero.
        if (turnsPerStep <= 0)
            turnsPerStep = 1;

        // Integer division drops partial steps: 7 turns at 2 per step gives 3 steps. With maxSteps
        // 4, 11 turns give 5 steps, which are cut to 4 and pay 4 gold and 4 points. The cap is
        // skipped when maxSteps is zero or less.
        int steps = turns / turnsPerStep;

        if (maxSteps > 0)
            steps = Mathf.Min(steps, maxSteps);

        if (steps <= 0)
            return Failure(false, $"Battle was too short ({turns} turns)");

        float bonus = steps * bonusPerStep;
        int cultistPoints = steps * cultistPointsPerStep;

        return Success(
            bonus,
            cultistPoints,
            $"Long battle: {turns} turns, +{bonus:0.##}",
            $"Cult points: +{cultistPoints}"
        );
    }
}
