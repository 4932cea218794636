/*
 * Keeps a scene-wide record of fixer purchases and applies their effects. TryBuy prices an offer
 * from its purchase count, spends gold through EconomyManager and applies the effect by offer
 * type. Only then does it count the purchase, and it returns the gold if the effect fails. Counts
 * are keyed by offerId, with each id's type stored beside it, so ApplyAllRuntimeEffects can set
 * pedestal slots and hall comfort from totals per type.
 */
using System.Collections.Generic;
using UnityEngine;

public class FixerProgressManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static FixerProgressManager Instance { get; private set; }

    [Header("References")]
    [SerializeField] private SpellPedestal targetPedestal;
    [SerializeField] private HallComfortManager hallComfortManager;

    [Header("Prepared card slots")]
    [SerializeField] private int basePreparedCardSlots = 3;

    /// <summary>
    /// Purchase counts per offerId; an offer with a blank offerId is never entered, so its count
    /// stays 0.
    /// </summary>
    private readonly Dictionary<string, int> purchasesByOfferId = new();
    /// <summary>
    /// Type of each counted offerId, recorded at purchase so totals per type need no offer assets.
    /// </summary>
    private readonly Dictionary<string, FixerOfferType> offerTypesById = new();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Falls back to the HallComfortManager singleton if none is assigned;
        // ApplyHallComfortUpgrade tries again later.
        if (hallComfortManager == null)
            hallComfortManager = HallComfortManager.Instance;
    }

    private void Start()
    {
        ApplyAllRuntimeEffects();
    }

    public int GetPurchaseCount(FixerOfferData offer)
    {
        if (offer == null || string.IsNullOrWhiteSpace(offer.offerId))
            return 0;

        if (!purchasesByOfferId.TryGetValue(offer.offerId, out int count))
            return 0;

        return count;
    }

    public int GetNextPrice(FixerOfferData offer)
    {
        if (offer == null)
            return -1;

        int current = GetPurchaseCount(offer);

        if (offer.HasReachedMax(current))
            return -1;

        // Hall comfort is sold out once its visual max is reached, even with prices left in the
        // list, unless repeatLastPriceIfExceeded is set.
        if (
            offer.offerType == FixerOfferType.UpgradeHallComfort &&
            hallComfortManager != null &&
            hallComfortManager.HasReachedVisualMax() &&
            !offer.repeatLastPriceIfExceeded
        )
        {
            return -1;
        }

        return offer.GetPriceForPurchaseIndex(current);
    }

    public bool IsSoldOut(FixerOfferData offer)
    {
        return GetNextPrice(offer) < 0;
    }

    public bool TryBuy(FixerOfferData offer)
    {
        if (offer == null)
            return false;

        // Uses the same pricing as the slot display, so a sold-out offer is rejected before any
        // gold moves.
        int price = GetNextPrice(offer);
        if (price < 0)
            return false;

        if (EconomyManager.Instance == null)
        {
            Debug.LogError("[FixerProgressManager] EconomyManager missing.");
            return false;
        }

        if (!EconomyManager.Instance.TrySpendGold(price))
        {
            Debug.Log("[FixerProgressManager] Not enough gold.");
            return false;
        }

        if (!ApplyOffer(offer))
        {
            // Gold is returned through ShopManager.AddGold when ShopManager exists, and returning
            // false leaves the count unchanged.
            if (ShopManager.Instance != null)
                ShopManager.Instance.AddGold(price);

            Debug.LogWarning("[FixerProgressManager] Offer apply failed. Gold refunded.");
            return false;
        }

        // The count advances only after the effect applied, so a failed buy keeps the same price
        // tier. E.g. two buys with prices 40, 70, 110 leave count 2 and next price 110.
        if (!string.IsNullOrWhiteSpace(offer.offerId))
        {
            if (!purchasesByOfferId.ContainsKey(offer.offerId))
                purchasesByOfferId[offer.offerId] = 0;

            purchasesByOfferId[offer.offerId]++;
            offerTypesById[offer.offerId] = offer.offerType;
        }

        Debug.Log($"[FixerProgressManager] Bought offer '{offer.displayName}'. Purchase count = {GetPurchaseCount(offer)}");
        return true;
    }

    private bool ApplyOffer(FixerOfferData offer)
    {
        switch (offer.offerType)
        {
            case FixerOfferType.AddPreparedCardSlot:
                return ApplyPreparedCardSlotUpgrade();

            case FixerOfferType.UpgradeHallComfort:
                return ApplyHallComfortUpgrade();

            case FixerOfferType.UpgradeTrapSystem:
                return TrapManager.Instance != null && TrapManager.Instance.TryUpgradeTrapTier();

            case FixerOfferType.UpgradeDailyVisitorCapacity:
                return DayVisitorCapacityManager.Instance != null && DayVisitorCapacityManager.Instance.TryBuyUpgrade();

            default:
                return false;
        }
    }

    private bool ApplyPreparedCardSlotUpgrade()
    {
        if (targetPedestal == null)
        {
            Debug.LogError("[FixerProgressManager] targetPedestal is not assigned.");
            return false;
        }

        // Active slots become the pedestal's maxSlots plus one.
        targetPedestal.SetActiveSlotsCount(targetPedestal.maxSlots + 1);

        Debug.Log($"[FixerProgressManager] Prepared card slots upgraded to {targetPedestal.maxSlots}");
        return true;
    }

    private bool ApplyHallComfortUpgrade()
    {
        if (hallComfortManager == null)
            hallComfortManager = HallComfortManager.Instance;

        if (hallComfortManager == null)
        {
            Debug.LogError("[FixerProgressManager] HallComfortManager missing.");
            return false;
        }

        // Its result decides whether TryBuy keeps or refunds the gold.
        return hallComfortManager.TryUpgradeComfortLevel();
    }

    public void ApplyAllRuntimeEffects()
    {
        // Sets totals rather than adding: with base 3 and two AddPreparedCardSlot purchases the
        // pedestal gets 5 slots, and from Start with nothing counted yet it gets 3 slots and
        // comfort level 0.
        if (targetPedestal != null)
        {
            int preparedBoostCount = GetTotalPurchasesByType(FixerOfferType.AddPreparedCardSlot);
            int totalSlots = basePreparedCardSlots + preparedBoostCount;
            targetPedestal.SetActiveSlotsCount(totalSlots);
        }

        if (hallComfortManager != null)
        {
            int hallUpgradeCount = GetTotalPurchasesByType(FixerOfferType.UpgradeHallComfort);
            hallComfortManager.SetComfortLevel(hallUpgradeCount);
        }
    }

    public int GetTotalPurchasesByType(FixerOfferType type)
    {
        int total = 0;

        // Sums the counts of every id whose recorded type matches.
        foreach (var pair in purchasesByOfferId)
        {
            if (offerTypesById.TryGetValue(pair.Key, out FixerOfferType offerType) && offerType == type)
                total += pair.Value;
        }

        return total;
    }
}
