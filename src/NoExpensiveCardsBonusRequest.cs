/*
 * Rewards battles in which no played card cost more than maxAllowedManaCost, reading the costs
 * from card_cost: events in the battle report. It pays gold only, with zero cultist points.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "Visitor Requests/No Expensive Cards Bonus",
    fileName = "NoExpensiveCardsBonusRequest"
)]
public class NoExpensiveCardsBonusRequest : VisitorRequest
{
    [Header("Rule")]
    public int maxAllowedManaCost = 1;

    [Header("Reward")]
    public float successBonus = 4f;
    public bool zeroRewardOnFailure = true;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.battleReport == null)
            return Failure(zeroRewardOnFailure, "No battle context");

        if (WereExpensiveCardsPlayed(context, maxAllowedManaCost))
            return Failure(zeroRewardOnFailure, $"Used card costing more than {maxAllowedManaCost}");

        return Success(
            successBonus,
            0,
            $"No cards above {maxAllowedManaCost} mana: +{successBonus:0.##}"
        );
    }

    /// <summary>
    /// Looks for events made of the card_cost: prefix followed by an integer and returns true on
    /// the first cost above the limit. Events without the prefix and suffixes that do not parse as
    /// an int are ignored, and a null event list counts as no expensive cards. With the default
    /// limit of 1, card_cost:2 triggers it and card_cost:1 does not.
    /// </summary>
    private bool WereExpensiveCardsPlayed(VisitorRequestContext context, int maxAllowedCost)
    {
        if (context == null || context.battleReport == null || context.battleReport.events == null)
            return false;

        for (int i = 0; i < context.battleReport.events.Count; i++)
        {
            string ev = context.battleReport.events[i];
            if (string.IsNullOrWhiteSpace(ev))
                continue;

            if (!ev.StartsWith("card_cost:"))
                continue;

            string raw = ev.Substring("card_cost:".Length);

            if (int.TryParse(raw, out int cost))
            {
                if (cost > maxAllowedCost)
                    return true;
            }
        }

        return false;
    }
}
