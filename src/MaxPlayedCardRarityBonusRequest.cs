/*
 * Pays gold and cultist points based on the highest card rarity played, as the context reports it.
 * Any rarity other than Uncommon, Rare, Epic and Legendary pays nothing and fails.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "Visitor Requests/Max Played Card Rarity Bonus",
    fileName = "MaxPlayedCardRarityBonusRequest"
)]
public class MaxPlayedCardRarityBonusRequest : VisitorRequest
{
    public float uncommonBonus = 1f;
    public float rareBonus = 2f;
    public float epicBonus = 4f;
    public float legendaryBonus = 8f;

    /// <summary>
    /// When true, the point values below are ignored and the points are the matching gold bonus
    /// rounded to an integer.
    /// </summary>
    public bool useSameValueForCultistPoints = true;
    public int uncommonCultPoints = 1;
    public int rareCultPoints = 2;
    public int epicCultPoints = 4;
    public int legendaryCultPoints = 8;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null)
            return Failure(false, "No battle context");

        CardRarity max = context.GetHighestPlayedCardRarity();

        float bonus = max switch
        {
            CardRarity.Uncommon => uncommonBonus,
            CardRarity.Rare => rareBonus,
            CardRarity.Epic => epicBonus,
            CardRarity.Legendary => legendaryBonus,
            _ => 0f
        };

        // Example with the defaults: a highest rarity of Epic gives 4 gold and RoundToInt(4) = 4
        // points. With useSameValueForCultistPoints off, it would give epicCultPoints instead.
        int cultPoints = max switch
        {
            CardRarity.Uncommon => useSameValueForCultistPoints ? Mathf.RoundToInt(uncommonBonus) : uncommonCultPoints,
            CardRarity.Rare => useSameValueForCultistPoints ? Mathf.RoundToInt(rareBonus) : rareCultPoints,
            CardRarity.Epic => useSameValueForCultistPoints ? Mathf.RoundToInt(epicBonus) : epicCultPoints,
            CardRarity.Legendary => useSameValueForCultistPoints ? Mathf.RoundToInt(legendaryBonus) : legendaryCultPoints,
            _ => 0
        };

        // The request fails only when both rewards are non-positive, so a rarity whose gold is set
        // to 0 can still succeed on points alone.
        if (bonus <= 0f && cultPoints <= 0)
            return Failure(false, "No rare card used");

        return Success(
            bonus,
            cultPoints,
            $"Highest card rarity {max}: +{bonus:0.##}",
            $"Cult points: +{cultPoints}"
        );
    }
}
