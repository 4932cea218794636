/*
 * Turns the end of a combat day into a DayRewardResult. BuildDayResult takes the day number, asks
 * BuildVisitorResults for one entry per seated visitor, adds the trap contract payout and
 * subtracts rent. Each visitor entry comes from BuildSingleVisitorResult, which runs the visitor's
 * requests against a shared context, sums their bonuses and penalties, calls FinalizeResult for
 * coins and writes the breakdown lines shown to the player. Building a visitor entry also hands
 * earned cult points to VisitorProgressManager, so every call has that side effect.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DayRewardBuilder : MonoBehaviour
{
    public static DayRewardBuilder Instance { get; private set; }

    [Header("Economy")]
    public int baseRentToPay;

    void Awake()
    {
        // A second builder in the scene destroys its own GameObject and returns, so Instance keeps
        // pointing at the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public DayRewardResult BuildDayResult(bool playerWon)
    {
        // Falls back to day 1 when no DayCycleManager exists.
        int dayIndex = DayCycleManager.Instance != null ? DayCycleManager.Instance.currentDayIndex : 1;

        DayRewardResult dayResult = new DayRewardResult
        {
            dayIndex = dayIndex,
            playerWon = playerWon,
            rentToPay = baseRentToPay
        };

        dayResult.visitorResults = BuildVisitorResults(playerWon);
        dayResult.totalCoinsEarned = dayResult.visitorResults.Sum(v => v.coins);

        if (TrapManager.Instance != null)
        {
            TrapDayPayoutResult trapPayout = TrapManager.Instance.BuildDayPayoutResult();
            dayResult.trapDelta = trapPayout.totalDelta;
            dayResult.trapContractName = trapPayout.contractName;
            // Copies the lines into a fresh list so the result does not share the payout's list; a
            // null list becomes empty.
            dayResult.trapSummaryLines = trapPayout.lines != null ? new List<string>(trapPayout.lines) : new List<string>();
            dayResult.totalCoinsEarned += dayResult.trapDelta;
        }

        // Worked example: visitors earn 3 and 2 coins, trap delta 1, rent 4, giving a total of 6
        // and a profit of 2; profit goes below zero whenever rent exceeds the total.
        dayResult.profitAfterRent = dayResult.totalCoinsEarned - dayResult.rentToPay;
        return dayResult;
    }

    public List<VisitorRewardResult> BuildVisitorResults(bool playerWon)
    {
        List<VisitorRewardResult> results = new List<VisitorRewardResult>();

        SeatingManager seatingManager = SeatingManager.Instance;
        if (seatingManager == null)
        {
            Debug.LogWarning("[DayRewardBuilder] SeatingManager is null.");
            return results;
        }

        VisitorActor[] allVisitors = FindObjectsByType<VisitorActor>(FindObjectsSortMode.None);
        // Read once so every visitor this day gets the same hall bonus; 0 without a
        // HallComfortManager.
        float hallBonus = HallComfortManager.Instance != null ? HallComfortManager.Instance.GetHallComfortBonus() : 0f;

        // Results follow the order of seatingManager.assignments, which the reward sequence later
        // plays in turn.
        foreach (SeatAssignment assignment in seatingManager.assignments)
        {
            if (!assignment.occupied || string.IsNullOrWhiteSpace(assignment.occupantId))
                continue;

            // A visitor counts only if its actor is still Seated; if several actors share the id
            // the first one found wins, and the search order is unspecified.
            VisitorActor actor = allVisitors.FirstOrDefault(a =>
                a != null &&
                a.data != null &&
                a.data.visitorId == assignment.occupantId &&
                a.state == VisitorActor.ActorState.Seated);

            if (actor == null)
                continue;

            SeatSlot slot = seatingManager.GetSlotByIndex(assignment.slotIndex);
            // Null when the slot is missing or has no placed seat, which gives a seat comfort
            // bonus of 0.
            SeatData seatData = TryGetSeatDataFromSlot(slot);

            VisitorRewardResult visitorResult = BuildSingleVisitorResult(
                actor.data,
                seatData,
                slot,
                assignment.slotIndex,
                hallBonus,
                playerWon);

            results.Add(visitorResult);
        }

        return results;
    }

    private VisitorRewardResult BuildSingleVisitorResult(
        VisitorData visitor,
        SeatData seat,
        SeatSlot seatSlot,
        int seatIndex,
        float hallBonus,
        bool playerWon)
    {
        VisitorRewardResult result = new VisitorRewardResult
        {
            visitorData = visitor,
            seatData = seat,
            baseMultiplier = visitor != null ? visitor.baseRewardMultiplier : 1f,
            seatComfortBonus = seat != null ? seat.comfort : 0f,
            hallComfortBonus = hallBonus
        };

        int cultPointsGained = 0;
        // Starts true, so a visitor with no requests, or whose requests all return null, counts as
        // fully satisfied.
        bool allRequestsSucceeded = true;

        VisitorRequestContext context = new VisitorRequestContext
        {
            visitor = visitor,
            seatData = seat,
            seatSlot = seatSlot,
            seatIndex = seatIndex,
            seatingManager = SeatingManager.Instance,
            playerWon = playerWon,
            battleReport = CombatManager.Instance != null ? CombatManager.Instance.LastBattleReport : null
        };

        if (visitor != null && visitor.requests != null)
        {
            foreach (VisitorRequest request in visitor.requests)
            {
                if (request == null)
                    continue;

                VisitorRequestResult requestResult = request.Evaluate(context);
                if (requestResult == null)
                    continue;

                if (requestResult.success)
                {
                    result.satisfiedRequestsCount++;
                }
                else
                {
                    result.failedRequestsCount++;
                    allRequestsSucceeded = false;
                }

                result.requestBonus += requestResult.bonusDelta;
                result.requestPenalty += requestResult.penaltyDelta;
                // Negative cult point deltas are clamped to 0, so a request can add points but
                // never remove them.
                cultPointsGained += Mathf.Max(0, requestResult.cultistPointsDelta);

                // One strict failure is enough; FinalizeResult then zeroes the multiplier and
                // coins whatever the bonuses.
                if (requestResult.forceZeroReward)
                    result.forceZeroReward = true;

                if (requestResult.modifierLines != null)
                    result.modifierLines.AddRange(requestResult.modifierLines);

                if (requestResult.extraDrops != null)
                    result.extraDrops.AddRange(requestResult.extraDrops);
            }
        }

        if (allRequestsSucceeded && visitor != null && visitor.cultistPointsOnAllRequestsSucceeded > 0)
        {
            cultPointsGained += visitor.cultistPointsOnAllRequestsSucceeded;
            result.modifierLines.Add($"All requests satisfied cult bonus: +{visitor.cultistPointsOnAllRequestsSucceeded}");
        }

        result.cultistPointsEarned = cultPointsGained;
        // Must run after all request values are summed, since it reads them to set totalMultiplier
        // and coins.
        result.FinalizeResult();

        result.speechLine = visitor != null
            ? (allRequestsSucceeded ? visitor.rewardSatisfiedLine : visitor.rewardUnsatisfiedLine)
            : string.Empty;

        // Points are granted here, while building, so calling BuildDayResult twice for one day
        // grants them twice.
        if (visitor != null && cultPointsGained > 0 && VisitorProgressManager.Instance != null)
        {
            VisitorProgressManager.Instance.AddCultistPoints(visitor, cultPointsGained);
        }

        // Inserted at the front after the request loop, so the list reads Base, Seat, Hall, then
        // the request lines, then the totals added below.
        result.modifierLines.Insert(0, $"Base: {result.baseMultiplier:0.##}");
        result.modifierLines.Insert(1, $"Seat: +{result.seatComfortBonus:0.##}");
        result.modifierLines.Insert(2, $"Hall: +{result.hallComfortBonus:0.##}");
        result.modifierLines.Add($"Requests total: +{result.requestBonus:0.##} -{result.requestPenalty:0.##}");

        if (result.forceZeroReward)
            result.modifierLines.Add("Reward zeroed by failed strict request");

        result.modifierLines.Add($"Cult points earned: {result.cultistPointsEarned}");
        result.modifierLines.Add($"Total: x{result.totalMultiplier:0.##}");
        result.modifierLines.Add($"Coins: {result.coins}");

        return result;
    }

    private SeatData TryGetSeatDataFromSlot(SeatSlot slot)
    {
        if (slot == null)
            return null;

        if (slot.placedSeat == null)
            return null;

        return slot.placedSeat.data;
    }
}
