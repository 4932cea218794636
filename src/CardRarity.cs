/// <summary>
/// Declared in ascending order: rarity comparisons and the highest played rarity rely on
/// the enum order.
/// </summary>
public enum CardRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
    Legendary
}
