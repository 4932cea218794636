using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop window for one merchant at a time. Slots are built from ShopManager state when it exists;
/// otherwise the inspector slotDefinitions list is shown as is.
/// </summary>
public class ShopUIController : MonoBehaviour
{
    [Header("UI")]
    public GameObject rootPanel;       // Panel_Shop (скрыт по умолчанию)
    public Transform contentParent;    // ShopContent (Grid/Vertical)
    public GameObject slotPrefab;      // prefab слота
    public Button finishButton;        // Button_Finish

    [Header("Runtime")]
    public ItemSpawner itemSpawner;    // ссылка на спавнер купленных предметов
    public List<ShopSlotData> slotDefinitions = new List<ShopSlotData>(); // обычно остается пустым, если используем ShopManager

    private Action _onClosedCallback;
    private List<ShopSlotUI> _slotUIs = new List<ShopSlotUI>();
    private VisitorData _currentMerchant; // текущий торговец (может быть null)

    private void Awake()
    {
        if (rootPanel != null) rootPanel.SetActive(false);
        if (finishButton != null) finishButton.onClick.AddListener(OnFinish);
    }

    /// <summary>
    /// Открыть магазин для конкретного торговца.
    /// Если передали null — магазин не открывается.
    /// </summary>
    public void OpenForMerchant(VisitorData merchantData, Action onClosed)
    {
        _onClosedCallback = onClosed;
        _currentMerchant = merchantData;
        if (merchantData == null)
        {
            Debug.LogWarning("[ShopUI] OpenForMerchant called with null merchantData");
            return;
        }

        if (!gameObject.activeSelf) gameObject.SetActive(true);

        // получить состояние товаров торговца из ShopManager
        ShopManager.MerchantShopState state = null;
        if (ShopManager.Instance != null)
        {
            state = ShopManager.Instance.GetOrCreateMerchantState(merchantData);
        }

        if (state == null)
        {
            Debug.LogWarning("[ShopUI] No ShopManager/merchant state available, fallback to inspector slots.");
            // своих слотов нет — используем inspector slotDefinitions как есть
        }
        else
        {
            // формируем слоты по state
            slotDefinitions = new List<ShopSlotData>();

            for (int i = 0; i < state.items.Count; i++)
            {
                var it = state.items[i];
                var slot = new ShopSlotData();
                // Slot ids combine the visitor id and the index. For example, visitor "m1" at
                // index 2 gives "m1_slot_2".
                slot.slotId = merchantData.visitorId + "_slot_" + i;
                slot.item = it;
                slot.slotIndex = i;
                slot.replaceWithRandomOnBuy = true;
                // ToArray gives each slot its own copy of the pool. The local fallback in
                // RequestBuy picks from this copy.
                slot.randomPool = state.data.randomShopPool != null ? state.data.randomShopPool.ToArray() : null;
                // A slot is unlocked only if unlockedFlags has a true entry at its index. A null
                // or shorter list locks the rest, so 4 items with flags [true, false] give
                // unlocked, locked, locked, locked.
                slot.locked = (state.unlockedFlags == null || i >= state.unlockedFlags.Count) ? true : !state.unlockedFlags[i];
                slotDefinitions.Add(slot);
            }
        }

        // показать панель и построить слоты
        if (rootPanel != null) rootPanel.SetActive(true);
        BuildSlots();

        Debug.Log("[ShopUI] OpenForMerchant success: " + merchantData.displayName);
    }

    /// <summary>
    /// Закрыть панель (без вызова onClosed).
    /// </summary>
    public void Hide()
    {
        // Hiding stops a purchase fade midway, so the slots are made opaque again for the next
        // open.
        var cg = GetOrAddContentCanvasGroup();
        if (cg != null) cg.alpha = 1f;

        if (rootPanel != null) rootPanel.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Every child of contentParent is destroyed, so it must hold nothing but slot instances.
    /// Destroy takes effect at the end of the frame, so old and new slots sit side by side until
    /// then.
    /// </summary>
    private void BuildSlots()
    {
        if (contentParent == null || slotPrefab == null)
        {
            Debug.LogWarning("[ShopUI] contentParent or slotPrefab not assigned.");
            return;
        }

        // очистка прежних слотов
        foreach (Transform t in contentParent)
            Destroy(t.gameObject);
        _slotUIs.Clear();

        // создать новые
        foreach (var sd in slotDefinitions)
        {
            var go = Instantiate(slotPrefab, contentParent);
            var ui = go.GetComponent<ShopSlotUI>();
            // The instantiated object stays under contentParent but is not tracked in _slotUIs.
            if (ui == null)
            {
                Debug.LogError("[ShopUI] slotPrefab missing ShopSlotUI");
                continue;
            }
            ui.Init(this, sd);
            _slotUIs.Add(ui);
        }
    }

    /// <summary>
    /// Попытаться купить: проверяем EconomyManager — и только при успешном списании спавним предмет.
    /// В дополнение сообщаем в ShopManager, чтобы заменить предмет в этом слоте рандомом.
    /// </summary>
    internal void RequestBuy(ShopSlotData slotData, ShopSlotUI slotUI)
    {
        if (slotData == null || slotData.item == null) return;

        if (slotData.locked)
        {
            Debug.Log("[ShopUI] slot locked - cannot buy");
            return;
        }

        if (EconomyManager.Instance == null)
        {
            Debug.LogError("[ShopUI] No EconomyManager instance.");
            return;
        }

        // Gold is taken before any spawn, and only if TrySpendGold succeeds. A locked slot or a
        // null item returns earlier without charging.
        int price = EconomyManager.Instance.GetBuyPrice(slotData.item);
        bool spent = EconomyManager.Instance.TrySpendGold(price);
        if (!spent)
        {
            Debug.Log("[ShopUI] Not enough gold");
            return;
        }

        GameObject spawned = null;
        if (itemSpawner != null)
        {
            // The scene's itemSpawner takes priority over ShopManager.SpawnPurchasedItem.
            spawned = itemSpawner.Spawn(slotData.item);
        }
        else if (ShopManager.Instance != null)
        {
            // fallback: использовать общий SpawnPurchasedItem
            spawned = ShopManager.Instance.SpawnPurchasedItem(slotData.item);
        }

        if (spawned == null)
        {
            // Nothing was handed over, so the gold goes back and the slot keeps its item.
            Debug.LogWarning("[ShopUI] Spawn failed or no ItemSpawner assigned");
            ShopManager.Instance.AddGold(price);
            return;
        }

        Debug.Log("[ShopUI] Bought " + slotData.item.displayName + " for " + price + " gold");

        // Сообщаем ShopManager, что слот куплен — он заменит товар на случайный
        if (_currentMerchant != null && ShopManager.Instance != null)
        {
            // ShopManager replaces the item in its own state. The fade below then rebuilds
            // slotDefinitions from that state, so this slotData is not edited here.
            ShopManager.Instance.BuyFromSlot(_currentMerchant.visitorId, slotData.slotIndex);
        }
        else
        {
            // fallback: локально заменить на случайный из slot.randomPool
            if (slotData.replaceWithRandomOnBuy && slotData.randomPool != null && slotData.randomPool.Length > 0)
            {
                // Integer Random.Range excludes its upper bound, so the index is always within
                // 0..Length-1.
                slotData.item = slotData.randomPool[UnityEngine.Random.Range(0, slotData.randomPool.Length)];
            }
        }

        // анимация исчезновения старого товара (через canvasgroup alpha) и перестроение слотов
        StartCoroutine(FadeOutRebuildAndFadeIn(0.12f));
    }

    /// <summary>
    /// Попытка разблокировать слот: списывает UnlockPrice через EconomyManager и просит ShopManager разблокировать.
    /// </summary>
    internal void RequestUnlock(ShopSlotData slotData, ShopSlotUI slotUI)
    {
        if (slotData == null) return;
        if (!slotData.locked) return; // ничего не делаем

        if (EconomyManager.Instance == null)
        {
            Debug.LogError("[ShopUI] No EconomyManager instance.");
            return;
        }

        // Получаем цену разблокировки: если привязан торговец и есть ShopManager — берем цену из ShopManager (дефолт 50),
        // иначе — из EconomyManager.
        int unlockPrice = 0;
        if (_currentMerchant != null && ShopManager.Instance != null)
        {
            // 50 is passed as the default unlock price for this slot.
            unlockPrice = ShopManager.Instance.GetUnlockPriceForSlot(_currentMerchant, slotData.slotIndex, 50);
        }
        else
        {
            unlockPrice = EconomyManager.Instance.GetUnlockPrice(slotData.item);
        }

        bool spent = EconomyManager.Instance.TrySpendGold(unlockPrice);
        if (!spent)
        {
            Debug.Log("[ShopUI] Not enough gold to unlock");
            return;
        }

        // помечаем слот как разблокированный:
        if (_currentMerchant != null && ShopManager.Instance != null)
        {
            var ok = ShopManager.Instance.UnlockSlot(_currentMerchant.visitorId, slotData.slotIndex);
            if (!ok)
            {
                Debug.LogWarning("[ShopUI] UnlockSlot failed (maybe already unlocked?): slotIndex=" + slotData.slotIndex);
            }
        }
        else
        {
            // fallback: меняем локально
            slotData.locked = false;
        }

        // анимация перехода (fade out старого содержимого, перестроение слота в разблокированный вид, fade in)
        StartCoroutine(FadeOutRebuildAndFadeIn(0.12f));
    }

    /// <summary>
    /// Закрытие окна магазина — вызываем callback (продолжаем визит).
    /// </summary>
    private void OnFinish()
    {
        // The panel hides before the callback runs. An exception from the callback is only logged,
        // and the finally block still clears both fields, so a second finish invokes nothing.
        Hide();

        // вызов callback - гарантируем безопасность (try/catch)
        try
        {
            _onClosedCallback?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.LogError("[ShopUI] Exception when invoking onClosed callback: " + ex);
        }
        finally
        {
            _onClosedCallback = null;
            _currentMerchant = null;
        }
    }

    // ----------------- Animation helpers -----------------

    // Попытаться получить/создать canvasgroup на content чтобы плавно менять alpha
    private CanvasGroup GetOrAddContentCanvasGroup()
    {
        // The CanvasGroup is added on first use and then kept on contentParent, so one alpha value
        // fades all slots together.
        if (contentParent == null) return null;
        var go = contentParent.gameObject;
        var cg = go.GetComponent<CanvasGroup>();
        if (cg == null) cg = go.AddComponent<CanvasGroup>();
        return cg;
    }

    // FadeOut -> refresh slot definitions and rebuild slots -> FadeIn
    private System.Collections.IEnumerator FadeOutRebuildAndFadeIn(float singleDuration)
    {
        var cg = GetOrAddContentCanvasGroup();
        // fallback: если нет canvasgroup - просто перестроим и выйдем
        if (cg == null)
        {
            BuildSlots();
            yield break;
        }

        // Fade out
        float t = 0f;
        // The 0.01 s floor keeps t / dur from dividing by zero. The default 0.12 s per half makes
        // the whole transition about 0.24 s.
        float dur = Mathf.Max(0.01f, singleDuration);
        while (t < dur)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(1f, 0f, t / dur);
            yield return null;
        }
        // This pins the exact end value whatever the last frame's step was.
        cg.alpha = 0f;

        // подменить данные: если есть merchant — пересчитать slotDefinitions из менеджера
        if (_currentMerchant != null && ShopManager.Instance != null)
        {
            // Same slot rules as OpenForMerchant. Without a merchant, the existing
            // slotDefinitions, with any local item swap or unlock, are rebuilt unchanged.
            var state = ShopManager.Instance.GetOrCreateMerchantState(_currentMerchant);
            // rebuild slot definitions for UI
            slotDefinitions = new List<ShopSlotData>();
            for (int i = 0; i < state.items.Count; i++)
            {
                var it = state.items[i];
                var slot = new ShopSlotData();
                slot.slotId = _currentMerchant.visitorId + "_slot_" + i;
                slot.item = it;
                slot.slotIndex = i;
                slot.replaceWithRandomOnBuy = true;
                slot.randomPool = state.data.randomShopPool != null ? state.data.randomShopPool.ToArray() : null;
                slot.locked = (state.unlockedFlags == null || i >= state.unlockedFlags.Count) ? true : !state.unlockedFlags[i];
                slotDefinitions.Add(slot);
            }
        }

        // перестроить визуал слотов
        BuildSlots();

        // Fade in
        t = 0f;
        while (t < dur)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(0f, 1f, t / dur);
            yield return null;
        }
        cg.alpha = 1f;
    }

    /// <summary>
    /// Утилита для слота — возвращает цену разблокировки (использует ShopManager если подходит).
    /// </summary>
    public int GetUnlockPriceForUI(ShopSlotData slotData)
    {
        // Returns 0 for no slot, and 50 when neither manager is available.
        if (slotData == null) return 0;
        if (_currentMerchant != null && ShopManager.Instance != null)
            return ShopManager.Instance.GetUnlockPriceForSlot(_currentMerchant, slotData.slotIndex, 50);
        return EconomyManager.Instance != null ? EconomyManager.Instance.GetUnlockPrice(slotData.item) : 50;
    }
}
