/*
 * Per-battle wrapper around a spell card asset that tracks its remaining uses, where a
 * usesPerBattle of 0 makes the card usable without limit.
 */
using UnityEngine;

public class CardRuntime
{
    public SpellCardData cardData;
    public int usesRemaining;

    public CardRuntime(SpellCardData data)
    {
        cardData = data;

        if (data == null)
        {
            usesRemaining = 0;
            return;
        }

        // 0 = infinite
        usesRemaining = (data.usesPerBattle == 0) ? 0 : data.usesPerBattle;
    }

    public bool IsUsable
    {
        get
        {
            // A null card is never usable, and a usesRemaining of 0 still counts as usable when
            // the asset allows unlimited uses.
            return cardData != null && (usesRemaining > 0 || cardData.usesPerBattle == 0);
        }
    }
}
