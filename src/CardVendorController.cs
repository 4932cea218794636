/*
 * Runs a card vendor on a door: the player can buy a random card from the current visitor's pool,
 * or hand over a card to upgrade or trade, and a merchant hand animates each exchange. The public
 * entry points check the shared _isHandling flag and charge gold through EconomyManager. They then
 * start a coroutine that moves the hand to a hidden anchor, spawns or changes the card, brings the
 * hand back and ejects the card. Vendor data comes from the door's current visitor, and the hand
 * and its anchors come from the door's visuals. Two events tell UI listeners when the pending
 * action or the handling state changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Awake reads DoorController from this same GameObject, and RequireComponent makes Unity add one
/// when this component is added in the editor.
/// </summary>
[RequireComponent(typeof(DoorController))]
public class CardVendorController : MonoBehaviour
{
    /// <summary>
    /// Both spawn paths instantiate this prefab and copy its lossyScale onto each new instance
    /// through RestoreWorldScale.
    /// </summary>
    [Tooltip("ОБЩИЙ world-space префаб карты с CardItem, DraggableObject, Rigidbody и Collider.")]
    public GameObject cardItemPrefab;

    [Tooltip("Fallback-точка, если release point не назначен.")]
    public Transform explicitSpawnPoint;

    [Header("Release")]
    [Tooltip("Точная точка, из которой карта должна вылетать/падать после возврата руки.")]
    public Transform explicitReleasePoint;

    [Tooltip("Если true — при сбросе карта получит rotation release point. Если false — сохранит rotation из руки.")]
    public bool useExplicitReleaseRotation = false;

    /// <summary>
    /// SpawnCardItemFallback reads this only when both explicit points are unset. It uses
    /// spawnPoint, or the spawner's own position when spawnPoint is null, always with identity
    /// rotation.
    /// </summary>
    [Tooltip("Опционально: ItemSpawner проекта. Нужен только как fallback.")]
    public ItemSpawner itemSpawner;

    [Header("Hand animation")]
    public float handMoveDuration = 0.35f;
    /// <summary>
    /// Seconds the hand waits at the hidden anchor before the card is spawned or changed.
    /// </summary>
    public float hiddenPauseDuration = 0.2f;
    /// <summary>
    /// Speed along the release direction. With 2.0 and forward (0,0,1), ReleaseCardFromExactPoint
    /// gives (0,0.8,2) and the fallback spawn gives (0,0.5,2).
    /// </summary>
    public float giveEjectForce = 2.0f;

    [Header("Rules")]
    [Tooltip("Если true, при покупке случайной карты вендор не продаёт карты, которые являются чьим-то upgradedVersion.")]
    public bool excludeUpgradeResultsFromRandomBuy = true;

    [Tooltip("Если true, при обмене сначала стараемся дать карту той же редкости, и только если её нет — лучше.")]
    public bool preferSameRarityOnTrade = true;

    [System.NonSerialized]
    public CardVendorAction pendingAction = CardVendorAction.None;

    private DoorController door;
    private bool _isHandling;
    /// <summary>
    /// Time.time deadline set 0.5 seconds after each sequence ends. ShouldIgnoreHandTrigger reports
    /// true until then.
    /// </summary>
    private float _ignoreHandTriggerUntil = 0f;

    public bool IsHandling => _isHandling;
    public bool ShouldIgnoreHandTrigger() => Time.time < _ignoreHandTriggerUntil;

    public CardVendorAction PendingAction => pendingAction;

    public event System.Action<CardVendorAction> OnPendingActionChanged;
    public event System.Action OnUiStateChanged;

    private void Awake()
    {
        door = GetComponent<DoorController>();
        if (door == null)
            Debug.LogError("[CardVendorController] Must be on same object as DoorController.");
    }

    private void NotifyUiStateChanged()
    {
        OnUiStateChanged?.Invoke();
    }

    /// <summary>
    /// Raises the UI event only on a real change, so setting the same value twice notifies nobody.
    /// </summary>
    private void SetHandling(bool value)
    {
        if (_isHandling == value)
            return;

        _isHandling = value;
        NotifyUiStateChanged();
    }

    /// <summary>
    /// Ignored while a sequence runs. The hand's receive state is refreshed before the events fire,
    /// so the hand already matches the new action when listeners run.
    /// </summary>
    public void SetPendingAction(CardVendorAction action)
    {
        if (_isHandling)
            return;

        pendingAction = action;
        RefreshHandTriggerState();
        OnPendingActionChanged?.Invoke(pendingAction);
        NotifyUiStateChanged();
        Debug.Log("[CardVendor] Pending action set: " + action);
    }

    public void CancelPendingAction()
    {
        if (_isHandling)
            return;

        pendingAction = CardVendorAction.None;
        RefreshHandTriggerState();
        OnPendingActionChanged?.Invoke(pendingAction);
        NotifyUiStateChanged();
        Debug.Log("[CardVendor] Pending action canceled.");
    }

    /// <summary>
    /// Returns true only once the coroutine has started. Gold is charged after the pool check and
    /// before the card is picked.
    /// </summary>
    public bool TryBuyRandomCard()
    {
        if (_isHandling)
            return false;

        VisitorData vendorData = GetCurrentVendorData();
        if (!HasValidVendor(vendorData))
            return false;

        var buyPool = BuildRandomBuyPool(vendorData.cardVendorPool);
        if (buyPool.Count == 0)
        {
            Debug.LogWarning("[CardVendor] Vendor has no valid cards for random buy.");
            return false;
        }

        // A negative price becomes zero, and TrySpendGold treats zero as free without touching
        // EconomyManager.
        int price = Mathf.Max(0, vendorData.cardBuyPrice);
        if (!TrySpendGold(price, "[CardVendor] Not enough gold to buy random card."))
            return false;

        var picked = PickWeightedRandomCard(buyPool);
        if (picked == null)
        {
            Debug.LogWarning("[CardVendor] Random card pick returned null.");
            return false;
        }

        // The flag is set before the coroutine starts, so a second call in the same frame is
        // already rejected.
        SetHandling(true);
        StartCoroutine(BuyRandomSequence(picked));
        return true;
    }

    /// <summary>
    /// Accepts a card only when a vendor is present, no sequence is running and an action is
    /// pending. Receiving is switched off so no second card arrives mid-sequence.
    /// </summary>
    public void ReceiveCardFromPlayer(CardItem cardItem, MerchantHand hand)
    {
        if (cardItem == null || hand == null)
            return;

        VisitorData vendorData = GetCurrentVendorData();
        if (!HasValidVendor(vendorData))
            return;

        if (_isHandling)
        {
            Debug.Log("[CardVendor] Already handling another sequence.");
            return;
        }

        if (pendingAction == CardVendorAction.None)
        {
            Debug.Log("[CardVendor] No pending action selected.");
            return;
        }

        SetHandling(true);
        hand.SetReceiveEnabled(false);
        StartCoroutine(HandlePlayerCardSequence(cardItem, hand, vendorData));
    }

    public VisitorData GetActiveVendorData()
    {
        return GetCurrentVendorData();
    }

    private bool HasValidVendor(VisitorData vendorData)
    {
        if (vendorData == null || !vendorData.isCardVendor)
        {
            Debug.LogWarning("[CardVendor] No card vendor present.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// For a positive price, a missing EconomyManager counts as a failed payment and logs failLog.
    /// </summary>
    private bool TrySpendGold(int price, string failLog)
    {
        if (price <= 0)
            return true;

        if (EconomyManager.Instance == null || !EconomyManager.Instance.TrySpendGold(price))
        {
            Debug.Log(failLog);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Without a hand, the card appears at the fallback point and handling clears at once.
    /// Otherwise the hand hides, receives a newly spawned card, returns to view and ejects it.
    /// </summary>
    private IEnumerator BuyRandomSequence(SpellCardData pickedCard)
    {
        MerchantHand hand = GetCurrentHand();
        if (hand == null)
        {
            Debug.LogWarning("[CardVendor] No hand found. Fallback spawn.");
            SpawnCardItemFallback(pickedCard);
            SetHandling(false);
            yield break;
        }

        hand.SetReceiveEnabled(false);
        hand.SetHoldingVisual(false);
        hand.ShowHand(true);

        yield return MoveHandToHidden(hand);
        yield return new WaitForSeconds(hiddenPauseDuration);

        CardItem spawnedCard = SpawnCardWorldNearHand(pickedCard, hand);
        if (spawnedCard != null)
        {
            hand.AttachSpawnedCard(spawnedCard);

            // Parenting with worldPositionStays false and zeroing the local pose puts the card
            // exactly on the hold anchor, so it follows the hand as the hand moves.
            Transform holdParent = hand.cardHoldAnchor != null ? hand.cardHoldAnchor : hand.transform;
            spawnedCard.transform.SetParent(holdParent, false);
            spawnedCard.transform.localPosition = Vector3.zero;
            spawnedCard.transform.localRotation = Quaternion.identity;
        }

        yield return null;
        yield return MoveHandToVisible(hand);
        yield return new WaitForSeconds(0.05f);

        ReleaseCardFromExactPoint(hand);

        hand.SetReceiveEnabled(false);
        // Starts the 0.5-second window in which hand trigger events can be ignored, and leaves
        // receiving off until SetPendingAction runs again.
        _ignoreHandTriggerUntil = Time.time + 0.5f;
        SetHandling(false);
        NotifyUiStateChanged();
    }

    /// <summary>
    /// pendingAction is read after the hidden pause. Whether or not the transaction succeeds, the
    /// same card object goes back to the player, changed or unchanged.
    /// </summary>
    private IEnumerator HandlePlayerCardSequence(CardItem givenCard, MerchantHand hand, VisitorData vendorData)
    {
        hand.AttachCard(givenCard);

        yield return MoveHandToHidden(hand);
        yield return new WaitForSeconds(hiddenPauseDuration);

        bool didTransaction = false;

        if (pendingAction == CardVendorAction.Upgrade)
            didTransaction = TryApplyUpgrade(givenCard, vendorData);
        else if (pendingAction == CardVendorAction.Trade)
            didTransaction = TryApplyTrade(givenCard, vendorData);

        if (!didTransaction)
            Debug.Log("[CardVendor] Card returned unchanged.");

        yield return MoveHandToVisible(hand);
        yield return new WaitForSeconds(0.05f);

        ReleaseCardFromExactPoint(hand);

        // The action is cleared after every hand-in, so each upgrade or trade needs a fresh
        // selection.
        pendingAction = CardVendorAction.None;
        RefreshHandTriggerState();
        OnPendingActionChanged?.Invoke(pendingAction);
        _ignoreHandTriggerUntil = Time.time + 0.5f;
        SetHandling(false);
        NotifyUiStateChanged();
    }

    /// <summary>
    /// Every check runs before payment, so a card with no upgrade, or an upgrade that points to
    /// itself, costs nothing.
    /// </summary>
    private bool TryApplyUpgrade(CardItem givenCard, VisitorData vendorData)
    {
        if (givenCard == null || givenCard.cardData == null)
        {
            Debug.Log("[CardVendor] Upgrade failed: given card or cardData is null.");
            return false;
        }

        SpellCardData source = givenCard.cardData;
        SpellCardData upgraded = TryGetUpgradeVersion(source);

        if (upgraded == null)
        {
            Debug.Log("[CardVendor] Upgrade failed: '" + source.displayName + "' has no upgradedVersion.");
            return false;
        }

        if (upgraded == source)
        {
            Debug.LogWarning("[CardVendor] Upgrade failed: upgradedVersion of '" + source.displayName + "' points to itself.");
            return false;
        }

        int price = Mathf.Max(0, vendorData.cardUpgradePrice);
        if (!TrySpendGold(price, "[CardVendor] Not enough gold for upgrade."))
            return false;

        // The same CardItem object is kept, and only its data and visuals change.
        givenCard.cardData = upgraded;
        givenCard.UpdateVisuals();

        Debug.Log("[CardVendor] Upgraded card '" + source.displayName + "' -> '" + upgraded.displayName + "'");
        return true;
    }

    private bool TryApplyTrade(CardItem givenCard, VisitorData vendorData)
    {
        if (givenCard == null || givenCard.cardData == null)
        {
            Debug.Log("[CardVendor] Trade failed: given card or cardData is null.");
            return false;
        }

        SpellCardData source = givenCard.cardData;
        int price = Mathf.Max(0, vendorData.cardTradePrice);

        // The candidate is chosen before paying, so a trade with no candidate costs nothing.
        SpellCardData candidate = PickTradeCandidate(vendorData.cardVendorPool, source);
        if (candidate == null)
        {
            Debug.Log("[CardVendor] Trade failed: no valid candidate for '" + source.displayName + "'.");
            return false;
        }

        if (!TrySpendGold(price, "[CardVendor] Not enough gold for trade."))
            return false;

        givenCard.cardData = candidate;
        givenCard.UpdateVisuals();

        Debug.Log("[CardVendor] Traded card '" + source.displayName + "' -> '" + candidate.displayName + "'");
        return true;
    }

    /// <summary>
    /// Example: pool A, B, C with A.upgradedVersion = B gives upgradeResults {B} and returns {A,
    /// C}. If filtering removes every card, as when A and B upgrade into each other, the unfiltered
    /// list is returned.
    /// </summary>
    private List<SpellCardData> BuildRandomBuyPool(List<SpellCardData> pool)
    {
        List<SpellCardData> cleaned = CleanPool(pool);
        if (!excludeUpgradeResultsFromRandomBuy || cleaned.Count == 0)
            return cleaned;

        HashSet<SpellCardData> upgradeResults =
            new HashSet<SpellCardData>(
                cleaned
                    .Where(c => c != null && c.upgradedVersion != null)
                    .Select(c => c.upgradedVersion));

        var filtered = cleaned
            .Where(c => !upgradeResults.Contains(c))
            .ToList();

        return filtered.Count > 0 ? filtered : cleaned;
    }

    /// <summary>
    /// Rarity comparisons use the ordering of the CardRarity enum. Example: a Rare source and pool
    /// [Common X, Rare Y, Epic Z, the source] gives stronger {Y, Z, source} and noSelf {Y, Z}. With
    /// preferSameRarityOnTrade that returns Y, and without it a weighted pick between Y and Z.
    /// </summary>
    private SpellCardData PickTradeCandidate(List<SpellCardData> pool, SpellCardData source)
    {
        if (source == null)
            return null;

        List<SpellCardData> cleaned = CleanPool(pool);
        if (cleaned.Count == 0)
            return null;

        CardRarity minRarity = source.rarity;

        // Includes cards of the source's own rarity as well as higher ones.
        var stronger = cleaned
            .Where(c => c != null && c.rarity >= minRarity)
            .ToList();

        if (stronger.Count == 0)
            return null;

        var noSelf = stronger
            .Where(c => !SameCard(c, source))
            .ToList();

        if (preferSameRarityOnTrade)
        {
            var sameRarity = noSelf.Where(c => c.rarity == source.rarity).ToList();
            if (sameRarity.Count > 0)
                return PickWeightedRandomCard(sameRarity);

            var higherRarity = noSelf.Where(c => c.rarity > source.rarity).ToList();
            if (higherRarity.Count > 0)
                return PickWeightedRandomCard(higherRarity);
        }
        else
        {
            if (noSelf.Count > 0)
                return PickWeightedRandomCard(noSelf);
        }

        // Reached when noSelf is empty, so the pick comes from stronger, which then holds only
        // cards SameCard matches to the source.
        return PickWeightedRandomCard(stronger);
    }

    /// <summary>
    /// Always returns a new list, so callers filter it without changing the vendor's stored pool.
    /// </summary>
    private List<SpellCardData> CleanPool(List<SpellCardData> pool)
    {
        if (pool == null)
            return new List<SpellCardData>();

        return pool
            .Where(c => c != null)
            .ToList();
    }

    /// <summary>
    /// When the hand or anchor is missing, the coroutine ends at once and the sequence continues
    /// without moving the hand.
    /// </summary>
    private IEnumerator MoveHandToHidden(MerchantHand hand)
    {
        if (hand == null)
            yield break;

        DoorVisualController visuals = door != null ? door.doorVisuals : null;
        if (visuals == null || visuals.MerchantHandHiddenAnchor == null)
            yield break;

        // After the timed move, the snap sets the exact anchor pose and restores the hand's world
        // scale.
        yield return MoveTransform(hand.transform, visuals.MerchantHandHiddenAnchor, handMoveDuration);
        SnapHandToAnchor(hand, visuals.MerchantHandHiddenAnchor);
    }

    private IEnumerator MoveHandToVisible(MerchantHand hand)
    {
        if (hand == null)
            yield break;

        DoorVisualController visuals = door != null ? door.doorVisuals : null;
        if (visuals == null || visuals.MerchantHandVisibleAnchor == null)
            yield break;

        // The hand is shown before it starts moving, so it is visible for the whole return trip.
        hand.ShowHand(true);

        yield return MoveTransform(hand.transform, visuals.MerchantHandVisibleAnchor, handMoveDuration);
        SnapHandToAnchor(hand, visuals.MerchantHandVisibleAnchor);
    }

    /// <summary>
    /// Start and end poses are read once, so an anchor that moves during the tween is not followed.
    /// Example: duration 0.35 and deltaTime 0.1 give a raw t of 0.286, which SmoothStep eases to
    /// about 0.198.
    /// </summary>
    private IEnumerator MoveTransform(Transform target, Transform destination, float duration)
    {
        if (target == null || destination == null)
            yield break;

        // Если у руки и anchor один parent, двигаем в local-space.
        bool useLocalSpace = target.parent == destination.parent && target.parent != null;

        float elapsed = 0f;
        float dur = Mathf.Max(0.0001f, duration);

        // Local space is used only when the hand and anchor share a non-null parent. Otherwise
        // world poses are interpolated.
        if (useLocalSpace)
        {
            Vector3 startLocalPos = target.localPosition;
            Quaternion startLocalRot = target.localRotation;

            Vector3 endLocalPos = destination.localPosition;
            Quaternion endLocalRot = destination.localRotation;

            while (elapsed < dur)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / dur);
                t = Mathf.SmoothStep(0f, 1f, t);

                target.localPosition = Vector3.Lerp(startLocalPos, endLocalPos, t);
                target.localRotation = Quaternion.Slerp(startLocalRot, endLocalRot, t);
                yield return null;
            }

            // The loop can stop short of t = 1 only through rounding, so the end pose is assigned
            // exactly.
            target.localPosition = endLocalPos;
            target.localRotation = endLocalRot;
        }
        else
        {
            Vector3 startWorldPos = target.position;
            Quaternion startWorldRot = target.rotation;

            Vector3 endWorldPos = destination.position;
            Quaternion endWorldRot = destination.rotation;

            while (elapsed < dur)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / dur);
                t = Mathf.SmoothStep(0f, 1f, t);

                target.position = Vector3.Lerp(startWorldPos, endWorldPos, t);
                target.rotation = Quaternion.Slerp(startWorldRot, endWorldRot, t);
                yield return null;
            }

            target.position = endWorldPos;
            target.rotation = endWorldRot;
        }
    }

    /// <summary>
    /// The world scale is captured on entry and reapplied after the pose is set, so the hand keeps
    /// its world scale.
    /// </summary>
    private void SnapHandToAnchor(MerchantHand hand, Transform anchor)
    {
        if (hand == null || anchor == null)
            return;

        Transform t = hand.transform;
        Vector3 savedWorldScale = t.lossyScale;

        // Тот же parent — фиксируем local space, иначе world space
        if (t.parent == anchor.parent && t.parent != null)
        {
            t.localPosition = anchor.localPosition;
            t.localRotation = anchor.localRotation;
        }
        else
        {
            t.position = anchor.position;
            t.rotation = anchor.rotation;
        }

        RestoreWorldScale(t, savedWorldScale);
    }

    /// <summary>
    /// The card is created without a parent at the hold anchor's pose. With no parent,
    /// RestoreWorldScale sets its local scale to the prefab's lossyScale.
    /// </summary>
    private CardItem SpawnCardWorldNearHand(SpellCardData data, MerchantHand hand)
    {
        if (data == null || cardItemPrefab == null || hand == null)
            return null;

        Transform spawnRef = hand.cardHoldAnchor != null ? hand.cardHoldAnchor : hand.transform;

        GameObject obj = Object.Instantiate(
            cardItemPrefab,
            spawnRef.position,
            spawnRef.rotation
        );

        // Восстанавливаем world scale префаба независимо от текущего родителя.
        RestoreWorldScale(obj.transform, cardItemPrefab.transform.lossyScale);

        CardItem card = obj.GetComponent<CardItem>();
        // An instance without CardItem is destroyed at once, so no stray object is left in the
        // scene.
        if (card == null)
        {
            Debug.LogError("[CardVendor] SpawnCardWorldNearHand: prefab has no CardItem component.");
            Object.Destroy(obj);
            return null;
        }

        card.cardData = data;
        card.UpdateVisuals();

        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // The held card is made kinematic, with no gravity and no collisions, so it rides in
            // the hand without falling or hitting the door.
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.detectCollisions = false;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        // Activates the instance even if the prefab asset was saved inactive.
        obj.SetActive(true);
        return card;
    }

    private GameObject SpawnCardItemFallback(SpellCardData data)
    {
        if (data == null || cardItemPrefab == null)
            return null;

        Vector3 spawnPos;
        Quaternion spawnRot = Quaternion.identity;

        // The spawn point is chosen in this order: release point, then spawn point, then
        // itemSpawner, then 0.7 units in front of the vendor.
        if (explicitReleasePoint != null)
        {
            spawnPos = explicitReleasePoint.position;
            spawnRot = explicitReleasePoint.rotation;
        }
        else if (explicitSpawnPoint != null)
        {
            spawnPos = explicitSpawnPoint.position;
            spawnRot = explicitSpawnPoint.rotation;
        }
        else if (itemSpawner != null)
        {
            Transform spawn = itemSpawner.spawnPoint;
            spawnPos = spawn != null ? spawn.position : itemSpawner.transform.position;
            spawnRot = Quaternion.identity;
        }
        else
        {
            spawnPos = transform.position + transform.forward * 0.7f;
            spawnRot = Quaternion.identity;
        }

        GameObject obj = Object.Instantiate(cardItemPrefab, spawnPos, spawnRot);
        RestoreWorldScale(obj.transform, cardItemPrefab.transform.lossyScale);

        CardItem card = obj.GetComponent<CardItem>();
        if (card != null)
        {
            card.cardData = data;
            card.UpdateVisuals();
        }

        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // The card is thrown along the spawn rotation's forward plus a small upward push.
            // Identity rotation and force 2 give (0,0.5,2).
            rb.linearVelocity = spawnRot * Vector3.forward * giveEjectForce + Vector3.up * 0.5f;
        }

        return obj;
    }

    /// <summary>
    /// The velocity is computed before the hand lets go. The released card is then moved to the
    /// release point, so it starts from there and not from the hand.
    /// </summary>
    private void ReleaseCardFromExactPoint(MerchantHand hand)
    {
        if (hand == null || hand.HeldCard == null)
            return;

        Transform releasePoint = explicitReleasePoint != null ? explicitReleasePoint : explicitSpawnPoint;

        Vector3 ejectVelocity;

        if (releasePoint != null)
            ejectVelocity = releasePoint.forward * giveEjectForce + Vector3.up * 0.8f;
        else
            ejectVelocity = GetReleaseVelocity(hand.transform);

        CardItem released = hand.ReleaseHeldCard(ejectVelocity);
        if (released == null)
            return;

        if (releasePoint != null)
        {
            released.transform.position = releasePoint.position;

            // When useExplicitReleaseRotation is false, the card keeps the rotation it had in the
            // hand.
            if (useExplicitReleaseRotation)
                released.transform.rotation = releasePoint.rotation;
        }
    }

    /// <summary>
    /// Uses the vendor's own forward when no hand transform is given.
    /// </summary>
    private Vector3 GetReleaseVelocity(Transform handTransform)
    {
        if (handTransform == null)
            return transform.forward * giveEjectForce + Vector3.up * 0.8f;

        return handTransform.forward * giveEjectForce + Vector3.up * 0.8f;
    }

    /// <summary>
    /// Prefers the door's visitor data and falls back to the current actor's data. The is-null
    /// checks compare references only and skip Unity's overloaded equality.
    /// </summary>
    private VisitorData GetCurrentVendorData()
    {
        if (door == null)
            return null;

        VisitorData data = door.GetCurrentVisitorData();

        if (data is null)
        {
            VisitorActor actor = door.CurrentVisitorActor;
            if (actor is null)
                return null;

            data = actor.data;
        }

        return data;
    }

    private MerchantHand GetCurrentHand()
    {
        if (door == null || door.doorVisuals == null)
            return null;

        return door.doorVisuals.GetCurrentMerchantHand();
    }

    private void RefreshHandTriggerState()
    {
        MerchantHand hand = GetCurrentHand();
        if (hand == null)
            return;

        // The hand accepts cards only for Upgrade or Trade, and its holding visual mirrors whether
        // it holds a card.
        bool canReceive = pendingAction == CardVendorAction.Upgrade || pendingAction == CardVendorAction.Trade;
        hand.SetReceiveEnabled(canReceive);
        hand.SetHoldingVisual(hand.HeldCard != null);
    }

    /// <summary>
    /// Example: weights [3,0,2] give a total of 5 and a roll from 0 to 4. Rolls 0–2 pick the first
    /// card, 3–4 pick the third, and the zero-weight card is never chosen. Negative weights count
    /// as zero, and if every weight is zero or less the pick is uniform.
    /// </summary>
    private SpellCardData PickWeightedRandomCard(List<SpellCardData> pool)
    {
        if (pool == null || pool.Count == 0)
            return null;

        List<SpellCardData> validCards = pool.Where(c => c != null).ToList();
        if (validCards.Count == 0)
            return null;

        int totalWeight = 0;
        foreach (var card in validCards)
            totalWeight += Mathf.Max(0, card.weight);

        if (totalWeight <= 0)
            return validCards[UnityEngine.Random.Range(0, validCards.Count)];

        int rng = UnityEngine.Random.Range(0, totalWeight);
        int current = 0;

        foreach (var card in validCards)
        {
            current += Mathf.Max(0, card.weight);
            if (rng < current)
                return card;
        }

        return validCards[validCards.Count - 1];
    }

    private SpellCardData TryGetUpgradeVersion(SpellCardData source)
    {
        if (source == null)
            return null;

        return source.upgradedVersion;
    }

    /// <summary>
    /// Two cards match by reference or by equal cardIds that are not blank. Two blank ids never
    /// match.
    /// </summary>
    internal static bool SameCard(SpellCardData a, SpellCardData b)
    {
        if (a == null || b == null)
            return false;

        if (ReferenceEquals(a, b))
            return true;

        if (!string.IsNullOrWhiteSpace(a.cardId) && !string.IsNullOrWhiteSpace(b.cardId) && a.cardId == b.cardId)
            return true;

        return false;
    }

    /// <summary>
    /// Divides the desired world scale by the parent's lossyScale on each axis. Example: desired
    /// (1,1,1) under a parent of (2,0.5,1) gives a local scale of (0.5,2,1). An axis where the
    /// parent's scale is zero takes the desired value unchanged.
    /// </summary>
    private void RestoreWorldScale(Transform target, Vector3 desiredWorldScale)
    {
        if (target == null)
            return;

        Transform parent = target.parent;
        if (parent == null)
        {
            target.localScale = desiredWorldScale;
            return;
        }

        Vector3 parentScale = parent.lossyScale;

        target.localScale = new Vector3(
            parentScale.x != 0f ? desiredWorldScale.x / parentScale.x : desiredWorldScale.x,
            parentScale.y != 0f ? desiredWorldScale.y / parentScale.y : desiredWorldScale.y,
            parentScale.z != 0f ? desiredWorldScale.z / parentScale.z : desiredWorldScale.z
        );
    }
}
