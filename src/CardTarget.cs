/// <summary>
/// Target of a card's legacy runtime effect (SpellCardData.target). No code reads a value yet.
/// </summary>
public enum CardTarget
{
}
