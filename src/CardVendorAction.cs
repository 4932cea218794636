/// <summary>
/// What the card vendor waits for. None means no card is awaited; Upgrade and Trade wait for
/// the player to bring a card.
/// </summary>
public enum CardVendorAction
{
    None,
    Upgrade,
    Trade
}
