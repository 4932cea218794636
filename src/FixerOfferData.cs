/*
 * Asset describing one fixer offer: its identity, effect type, a price list indexed by how many
 * times it has been bought, and an optional purchase cap.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Shop/Fixer Offer", fileName = "FixerOffer")]
public class FixerOfferData : ScriptableObject
{
    [Header("Identity")]
    public string offerId;
    public string displayName;

    [TextArea]
    public string description;

    public Sprite icon;

    [Header("Type")]
    public FixerOfferType offerType;

    [Header("Pricing")]
    [Tooltip("Цена по уровням покупки. Например: 40, 70, 110")]
    public List<int> pricesPerPurchase = new List<int>();

    [Tooltip("Если покупок больше, чем цен в списке — использовать последнюю цену")]
    public bool repeatLastPriceIfExceeded = false;

    [Header("Limit")]
    [Tooltip("0 или меньше = без лимита")]
    public int maxPurchases = 0;

    public int GetPriceForPurchaseIndex(int purchaseIndex)
    {
        // A null or empty list prices every purchase at 50. With 40, 70, 110, index 0 gives 40 and
        // index 3 gives -1, or 110 if repeatLastPriceIfExceeded is set; negative indexes are
        // treated as 0.
        if (pricesPerPurchase == null || pricesPerPurchase.Count == 0)
            return 50;

        if (purchaseIndex < 0)
            purchaseIndex = 0;

        if (purchaseIndex < pricesPerPurchase.Count)
            return pricesPerPurchase[purchaseIndex];

        if (repeatLastPriceIfExceeded)
            return pricesPerPurchase[pricesPerPurchase.Count - 1];

        // -1 means no price is left, which FixerProgressManager.GetNextPrice passes on and the
        // slot shows as sold out.
        return -1;
    }

    public bool HasReachedMax(int currentPurchases)
    {
        // With maxPurchases 3, counts 0 to 2 give false and 3 gives true.
        if (maxPurchases <= 0)
            return false;

        return currentPurchases >= maxPurchases;
    }
}
