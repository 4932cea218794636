/*
 * Keeps the player's gold and builds each merchant's shop stock for the current game day. One
 * instance is kept as a singleton. On Start it waits for VisitorManager and subscribes to its
 * day-start event, which clears the cached merchant states so GetOrCreateMerchantState rebuilds a
 * showcase on its next call. A showcase is filled with fixed items first, then one-time items up
 * to a limit, then random-pool items, and is padded with nulls to the slot count, with a parallel
 * list of unlock flags. Buying removes the slot and appends a replacement at the end. One-time
 * purchases are recorded by trimmed item name so they leave every merchant's pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its whole GameObject.
    /// </summary>
    public static ShopManager Instance { get; private set; }

    [Header("Currency")]
    public int startingGold = 100;
    /// <summary>
    /// Starts at startingGold in Awake. ApplyDayDelta has no lower bound, so a negative delta can
    /// push this below zero.
    /// </summary>
    public int gold;
    /// <summary>
    /// Raised with the new balance after each change made through TrySpend, AddGold or
    /// ApplyDayDelta, but not by the initial assignment in Awake.
    /// </summary>
    public event Action<int> OnGoldChanged;

    [Serializable]
    public class MerchantShopState
    {
        /// <summary>
        /// Key for the merchantStates cache and the id that UnlockSlot and BuyFromSlot look up.
        /// </summary>
        public string visitorId;
        public VisitorData data;

        /// <summary>
        /// items and unlockedFlags are indexed in parallel. After generation, both hold exactly
        /// totalSlots entries, and a null item is an empty slot.
        /// </summary>
        public List<ItemData> items = new();
        public List<bool> unlockedFlags = new();

        // Кэш генерации.
        // -1 = ещё ни разу не генерировался ничего после последней полной очистки.
        public int generatedDayIndex = -1;
    }

    // Кэш состояний на текущий игровой день.
    private readonly Dictionary<string, MerchantShopState> merchantStates = new();
   

    // One-time-товары, купленные у ЛЮБОГО торговца.
    // Они должны исчезнуть из будущих пулов у всех торговцев.
    private readonly HashSet<string> permanentlyPurchasedOneTimeItemKeys = new();

    /// <summary>
    /// Optional; when unassigned, SpawnPurchasedItem logs a warning and returns null.
    /// </summary>
    [Header("Item spawn")]
    [Tooltip("Ссылка на ItemSpawner (поместить в сцену) — будет использоваться для спавна купленных предметов")]
    public ItemSpawner itemSpawner;

    /// <summary>
    /// Kept so OnDestroy can stop the wait if VisitorManager never appears.
    /// </summary>
    private Coroutine subscribeRoutine;

    #region Singleton

    private void Awake()
    {
        // A duplicate returns before touching Instance or gold, so the first instance keeps its
        // balance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        gold = startingGold;
    }

    private void Start()
    {
        // The subscription is deferred because VisitorManager.Instance may not exist yet when
        // Start runs.
        subscribeRoutine = StartCoroutine(BindVisitorManagerWhenReady());
    }

    private System.Collections.IEnumerator BindVisitorManagerWhenReady()
    {
        // Polls once per frame and only ends when a VisitorManager exists or OnDestroy stops it.
        while (VisitorManager.Instance == null)
        {
            yield return null;
        }

        VisitorManager.Instance.OnDayStarted += HandleDayStarted;
    }

    private void OnDestroy()
    {
        if (subscribeRoutine != null)
        {
            StopCoroutine(subscribeRoutine);
        }

        // The null check lets teardown succeed when VisitorManager was destroyed first.
        if (VisitorManager.Instance != null)
        {
            VisitorManager.Instance.OnDayStarted -= HandleDayStarted;
        }
    }
    #endregion

    #region Day changes

    /// <summary>
    /// The day argument is not read; any day start clears the whole cache.
    /// </summary>
    private void HandleDayStarted(VisitorDay day)
    {
        ResetDailyMerchantStates();
    }

    /// <summary>
    /// При смене дня очищаем кэш торговцев.
    /// Следующее GetOrCreateMerchantState заново сформирует витрину.
    /// Постоянные покупки остаются в permanentlyPurchasedOneTimeItemKeys.
    /// </summary>
    public void ResetDailyMerchantStates()
    {
        // Only showcases are dropped, while gold and permanently purchased keys survive. A
        // MerchantShopState still referenced elsewhere keeps its contents, but UnlockSlot and
        // BuyFromSlot can no longer reach it by id.
        merchantStates.Clear();
        Debug.Log("[ShopManager] Daily merchant states cleared. Shops will regenerate on next open.");
    }
    #endregion

    #region Gold

    public bool CanAfford(int amount)
    {
        // A pure check with no lower bound on amount, so any zero or negative amount returns true.
        return amount <= gold;
    }

    public bool TrySpend(int amount)
    {
        // Zero or negative amounts succeed without changing gold or raising OnGoldChanged.
        if (amount <= 0)
        {
            return true;
        }

        // With gold 30, spending 30 succeeds and leaves 0, while spending 31 fails and leaves gold
        // unchanged.
        if (gold >= amount)
        {
            gold -= amount;
            OnGoldChanged?.Invoke(gold);
            Debug.Log($"[ShopManager] Spent {amount}, gold={gold}");
            return true;
        }

        Debug.Log("[ShopManager] Not enough gold");
        return false;
    }

    public void AddGold(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        gold += amount;
        OnGoldChanged?.Invoke(gold);
        Debug.Log($"[ShopManager] Add gold {amount}, gold={gold}");
    }

    /// <summary>
    /// Accepts either sign, unlike AddGold and TrySpend. With gold 20 and a delta of -50, gold
    /// becomes -30, and the log shows -50.
    /// </summary>
    public void ApplyDayDelta(int amount)
    {
        if (amount == 0)
        {
            Debug.Log("[ShopManager] ApplyDayDelta: 0");
            return;
        }

        gold += amount;
        OnGoldChanged?.Invoke(gold);
        Debug.Log($"[ShopManager] ApplyDayDelta {amount:+#;-#;0}, gold={gold}");
    }
    #endregion

    #region Item spawning helper

    /// <summary>
    /// Пытаемся заспавнить предмет через ItemSpawner, если он назначен.
    /// </summary>
    public GameObject SpawnPurchasedItem(ItemData item)
    {
        // A null item returns null silently; only a missing spawner is logged.
        if (item == null)
        {
            return null;
        }

        if (itemSpawner == null)
        {
            Debug.LogWarning("[ShopManager] No ItemSpawner assigned — cannot spawn purchased item");
            return null;
        }

        return itemSpawner.Spawn(item);
    }
    #endregion

    #region Merchant states / витрина

    /// <summary>
    /// The cache hit is valid only when the entry was generated for the current day index. A stale
    /// or null entry is removed and rebuilt, so a day change is caught here even without
    /// HandleDayStarted. Returns null for a null visitor.
    /// </summary>
    public MerchantShopState GetOrCreateMerchantState(VisitorData visitor)
    {
        if (visitor == null)
        {
            return null;
        }

        // Falls back to -1 when no VisitorManager exists, which matches states generated in the
        // same situation.
        int currentDayIndex = VisitorManager.Instance != null
            ? VisitorManager.Instance.currentDayIndex
            : -1;

        if (merchantStates.TryGetValue(visitor.visitorId, out MerchantShopState cachedState))
        {
            // Если кэш с прошлого дня (или на данный момент не совпадает с текущим) — удаляем и перегенерируем.
            if (cachedState != null && cachedState.generatedDayIndex == currentDayIndex)
            {
                return cachedState;
            }

            merchantStates.Remove(visitor.visitorId);
        }

        MerchantShopState state = GenerateMerchantState(visitor, currentDayIndex);
        merchantStates[visitor.visitorId] = state;

        Debug.Log($"[ShopManager] Generated NEW merchant state for {visitor.displayName} on day {currentDayIndex}.");

        return state;
    }

    private MerchantShopState GenerateMerchantState(VisitorData visitor, int currentDayIndex)
    {
        MerchantShopState state = new MerchantShopState
        {
            visitorId = visitor.visitorId,
            data = visitor,
            generatedDayIndex = currentDayIndex,
            items = new List<ItemData>(),
            unlockedFlags = new List<bool>()
        };

        // Guarantees at least one slot even when shopSlots is zero or negative.
        int totalSlots = Mathf.Max(1, visitor.shopSlots);

        // -------------------------
        // 1) FIXED ITEMS ALWAYS FIRST
        // -------------------------
        if (visitor.fixedShopItems != null)
        {
            foreach (ItemData fixedItem in visitor.fixedShopItems)
            {
                if (fixedItem == null)
                {
                    continue;
                }

                // Не позволяем fixed-пулу выйти за число слотов.
                if (state.items.Count >= totalSlots)
                {
                    // Extra fixed items are dropped. With 3 slots and 5 fixed items, only the
                    // first three non-null, distinct-key items are kept.
                    break;
                }

                // Защита от дублей по ключу предмета.
                if (ContainsItemByKey(state.items, fixedItem))
                {
                    continue;
                }

                state.items.Add(fixedItem);
            }
        }

        // --------------------------------
        // 2) TRY TO FILL REST WITH ONEtime
        // --------------------------------
        int oneTimeLimit = Mathf.Clamp(visitor.maxOneTimeItemsPerDay, 0, totalSlots);
        // Counts only one-time items added in this step. A fixed item that shares a key with a
        // one-time pool entry does not count here, although CountCurrentOneTimeItems counts it
        // later.
        int usedOneTime = 0;

        // With 5 slots, 2 fixed items and a limit of 2, up to two one-time items are added,
        // leaving at least one slot for random items. The loop stops early when the pool is
        // exhausted.
        while (state.items.Count < totalSlots && usedOneTime < oneTimeLimit)
        {
            ItemData oneTime = PickRandomOneTimeItem(visitor, state.items);
            if (oneTime == null)
            {
                break;
            }

            state.items.Add(oneTime);
            usedOneTime++;
        }

        // --------------------------------
        // 3) FILL REMAINING WITH RANDOM
        // --------------------------------
        while (state.items.Count < totalSlots)
        {
            // PickRandomRegularItem falls back to repeats, so this loop fills every remaining slot
            // whenever randomShopPool has a non-null entry. Padding is only needed when that pool
            // is empty.
            ItemData random = PickRandomRegularItem(visitor, state.items);
            if (random == null)
            {
                break;
            }

            state.items.Add(random);
        }

        // -------------------------
        // 4) PAD TO EXACT SIZE
        // -------------------------
        while (state.items.Count < totalSlots)
        {
            // Слот без товара, чтобы размер витрин не разъезжался.
            state.items.Add(null);
        }

        // -------------------------
        // 5) INITIAL UNLOCKED SLOTS
        // -------------------------
        int unlocked = Mathf.Clamp(visitor.initialUnlockedSlots, 0, totalSlots);

        // The leading slots open first. With 4 slots and initialUnlockedSlots 2, the flags are
        // true, true, false, false.
        for (int i = 0; i < totalSlots; i++)
        {
            state.unlockedFlags.Add(i < unlocked);
        }

        Debug.Log($"[ShopManager] GenerateMerchantState: merchant={visitor.displayName}, totalSlots={totalSlots}, " +
                  $"fixed={visitor.fixedShopItems?.Count ?? 0}, oneTimeLimit={oneTimeLimit}, finalItems={state.items.Count}");

        return state;
    }

    /// <summary>
    /// Открытие слота с индексом.
    /// </summary>
    public bool UnlockSlot(string visitorId, int slotIndex)
    {
        // Needs a state already cached for this id. No price or gold check is made here;
        // GetUnlockPriceForSlot and TrySpend are separate calls.
        if (!merchantStates.TryGetValue(visitorId, out MerchantShopState state))
        {
            return false;
        }

        if (state == null || state.data == null)
        {
            return false;
        }

        if (slotIndex < 0 || slotIndex >= state.items.Count)
        {
            return false;
        }

        if (state.unlockedFlags == null || state.unlockedFlags.Count != state.items.Count)
        {
            // A missing or out-of-step flag list is rebuilt with every slot locked, which discards
            // earlier unlocks.
            state.unlockedFlags = new List<bool>(state.items.Count);
            for (int i = 0; i < state.items.Count; i++)
            {
                state.unlockedFlags.Add(false);
            }
        }

        // False is returned both for an already open slot and for invalid input, so the caller
        // cannot tell them apart.
        if (state.unlockedFlags[slotIndex])
        {
            return false; // уже открыт
        }

        state.unlockedFlags[slotIndex] = true;

        Debug.Log($"[ShopManager] UnlockSlot: visitor={visitorId}, slot={slotIndex} unlocked now.");
        return true;
    }

    /// <summary>
    /// Покупка предмета по индексу слота:
    /// – удаляем слот
    /// – добавляем новый справа (one-time или random)
    /// </summary>
    public ItemData BuyFromSlot(string visitorId, int slotIndex)
    {
        // Needs a cached state for this id. It does not check gold or whether the slot is
        // unlocked.
        if (!merchantStates.TryGetValue(visitorId, out MerchantShopState state))
        {
            return null;
        }

        if (state == null || state.data == null)
        {
            return null;
        }

        if (slotIndex < 0 || slotIndex >= state.items.Count)
        {
            return null;
        }

        ItemData bought = state.items[slotIndex];

        // 1) Пустой слот можно "купить" (= ничего не делать), чтобы не было NPE.
        if (bought == null)
        {
            // The empty slot moves to the end, items to its right shift left by one, and the list
            // length stays the same.
            state.items.RemoveAt(slotIndex);
            state.items.Add(null); // не добавляем новый товар
            return null;
        }

        // 2) Если купили one-time товар — запоминаем, чтобы больше его не было
        // ни у какого торговца.
        if (IsOneTimeItemForMerchant(state.data, bought))
        {
            // Keys are trimmed names, so any merchant's pool entry with the same name is excluded
            // afterwards. A blank key is not recorded.
            string boughtKey = GetItemKey(bought);
            if (!string.IsNullOrWhiteSpace(boughtKey))
            {
                permanentlyPurchasedOneTimeItemKeys.Add(boughtKey);
                Debug.Log($"[ShopManager] One-time item permanently removed from future pools: {bought.displayName} ({boughtKey})");
            }
        }

        // 3) Убираем слот
        state.items.RemoveAt(slotIndex);

        // 4) Добавляем новый справа
        ItemData newItem = GenerateReplacementItem(state.data, state.items);
        state.items.Add(newItem);

        Debug.Log($"[ShopManager] Bought from {visitorId} slot {slotIndex} -> {bought?.displayName ?? "NULL"}. " +
                  $"New rightmost = {newItem?.displayName ?? "NULL"}");

        return bought;
    }

    /// <summary>
    /// Генерирует один новый предмет для "справа".
    /// Если one-time из пула ещё не закончился — пытаемся взять one-time.
    /// Иначе — берём random.
    /// </summary>
    private ItemData GenerateReplacementItem(VisitorData visitor, List<ItemData> currentItems)
    {
        if (visitor == null)
        {
            return null;
        }

        // The cap is compared with one-time items currently on display, not with how many were
        // sold today. With a limit of 2, selling one one-time item lets the next replacement be
        // one-time again.
        int totalSlots = Mathf.Max(1, visitor.shopSlots);
        int currentOneTimeCount = CountCurrentOneTimeItems(visitor, currentItems);
        int maxOneTime = Mathf.Clamp(visitor.maxOneTimeItemsPerDay, 0, totalSlots);

        if (currentOneTimeCount < maxOneTime)
        {
            ItemData oneTime = PickRandomOneTimeItem(visitor, currentItems);
            if (oneTime != null)
            {
                return oneTime;
            }
        }

        return PickRandomRegularItem(visitor, currentItems);
    }

    private int CountCurrentOneTimeItems(VisitorData visitor, List<ItemData> currentItems)
    {
        // Counts every displayed item whose key matches this merchant's one-time pool, including
        // fixed items with the same name.
        if (visitor == null || currentItems == null || visitor.oneTimeShopPool == null)
        {
            return 0;
        }

        int count = 0;

        foreach (ItemData item in currentItems)
        {
            if (item == null)
            {
                continue;
            }

            // Считаем one-time тот предмет, который есть в oneTimeShopPool
            // именно у ЭТОГО торговца.
            if (IsOneTimeItemForMerchant(visitor, item))
            {
                count++;
            }
        }

        return count;
    }

    private ItemData PickRandomOneTimeItem(VisitorData visitor, List<ItemData> currentItems)
    {
        if (visitor == null || visitor.oneTimeShopPool == null || visitor.oneTimeShopPool.Count == 0)
        {
            return null;
        }

        // Items with a blank key pass the purchased and already-shown filters, because both checks
        // return false for such keys.
        List<ItemData> available = visitor.oneTimeShopPool
            .Where(i => i != null)

            // После покупки уже ни у какого торговца не встретится.
            .Where(i => !IsPermanentlyPurchasedOneTimeItem(i))

            // Нельзя добавить уже лежащий сейчас товар по тому же ключу.
            .Where(i => !ContainsItemByKey(currentItems, i))

            // Защита от дублей внутри самого пула по ключу, а не по объекту.
            .GroupBy(GetItemKey)
            .Select(g => g.First())
            .ToList();

        if (available.Count == 0)
        {
            return null;
        }

        // The integer Random.Range excludes its upper bound, so the index stays within 0 to Count
        // - 1.
        return available[Random.Range(0, available.Count)];
    }

    private ItemData PickRandomRegularItem(VisitorData visitor, List<ItemData> currentItems)
    {
        if (visitor == null || visitor.randomShopPool == null || visitor.randomShopPool.Count == 0)
        {
            return null;
        }

        List<ItemData> available = visitor.randomShopPool
            .Where(i => i != null)

            // Обычные товары могут повторяться у разных торговцев.
            // Ограничение дубликатов только внутри ЭТОЙ витрины.
            .Where(i => !ContainsItemByKey(currentItems, i))

            // Защита от дублей прямо в randomShopPool по ключу.
            .GroupBy(GetItemKey)
            .Select(g => g.First())
            .ToList();

        if (available.Count > 0)
        {
            return available[Random.Range(0, available.Count)];
        }

        // Фоллбек: если из-за фильтра не нашлось уникального random-предмета,
        // разрешаем любой из randomShopPool, чтобы витрина не оставалась пустой.
        List<ItemData> fallback = visitor.randomShopPool
            .Where(i => i != null)
            .ToList();

        // This fallback can return an item already on display, so a showcase may hold duplicate
        // regular items.
        if (fallback.Count == 0)
        {
            return null;
        }

        return fallback[Random.Range(0, fallback.Count)];
    }

    /// <summary>
    /// Проверяет, является ли item one-time предметом именно для этого торговца.
    /// Сравнение идёт по ключу предмета в oneTimeShopPool этого торговца.
    /// </summary>
    private bool IsOneTimeItemForMerchant(VisitorData visitor, ItemData item)
    {
        if (visitor == null || item == null || visitor.oneTimeShopPool == null)
        {
            return false;
        }

        // Сравниваем по ключу, а не по объекту.
        string itemKey = GetItemKey(item);

        // A linear scan comparing keys, so its cost grows with the one-time pool size on every
        // call.
        for (int i = 0; i < visitor.oneTimeShopPool.Count; i++)
        {
            ItemData oneTimeItem = visitor.oneTimeShopPool[i];

            if (oneTimeItem == null)
            {
                continue;
            }

            if (GetItemKey(oneTimeItem) == itemKey)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsPermanentlyPurchasedOneTimeItem(ItemData item)
    {
        if (item == null)
        {
            return false;
        }

        string key = GetItemKey(item);
        // Blank keys are never treated as purchased, so unnamed items cannot be removed
        // permanently.
        if (string.IsNullOrWhiteSpace(key))
        {
            return false;
        }

        return permanentlyPurchasedOneTimeItemKeys.Contains(key);
    }

    private bool ContainsItemByKey(List<ItemData> items, ItemData candidate)
    {
        if (candidate == null || items == null)
        {
            return false;
        }

        string candidateKey = GetItemKey(candidate);
        // A candidate with a blank key never counts as already present, so such items are never
        // deduplicated.
        if (string.IsNullOrWhiteSpace(candidateKey))
        {
            return false;
        }

        for (int i = 0; i < items.Count; i++)
        {
            ItemData item = items[i];
            if (item == null)
            {
                continue;
            }

            if (GetItemKey(item) == candidateKey)
            {
                return true;
            }
        }

        return false;
    }

    private string GetItemKey(ItemData item)
    {
        if (item == null)
        {
            return string.Empty;
        }

        // The key is the object's name with surrounding whitespace removed, compared
        // case-sensitively. Two different assets with the same name count as one item.
        return item.name.Trim();
    }
    #endregion

    #region Helpers

    public int GetUnlockPriceForSlot(VisitorData visitor, int slotIndex, int fallback = 50)
    {
        if (visitor == null)
        {
            return fallback;
        }

        // A configured per-slot price takes precedence when the index is within the list.
        if (visitor.unlockPricePerSlot != null && slotIndex >= 0 && slotIndex < visitor.unlockPricePerSlot.Count)
        {
            return visitor.unlockPricePerSlot[slotIndex];
        }

        // Otherwise the price grows by 25 per slot. With the default fallback, slot 3 costs 50 +
        // 75 = 125, and an index of -1 gives 25.
        return fallback + slotIndex * 25;
    }
    #endregion
}
