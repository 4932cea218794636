/*
 * Drives a card vendor panel: it shows the vendor's buy, trade and upgrade prices, switches
 * between the action buttons and a waiting-for-card panel, and enables buttons from the vendor's
 * state. ShowForVendor stores the visitor data and close callback, activates the object and
 * redraws. OnEnable subscribes to the vendor's two events and OnDisable drops them, and each
 * event, like each button click, reruns RefreshAll. Finish cancels any pending action, hides the
 * panel, calls the stored callback and clears the stored data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CardVendorUIController : MonoBehaviour
{
    [Header("References")]
    public CardVendorController vendor;
    public TextMeshProUGUI vendorNameText;

    [Header("Price texts")]
    public TextMeshProUGUI buyPriceText;
    public TextMeshProUGUI tradePriceText;
    public TextMeshProUGUI upgradePriceText;

    [Header("Panels")]
    public GameObject mainActionsRoot;
    public GameObject waitingForCardRoot;
    public TextMeshProUGUI waitingText;

    [Header("Buttons")]
    public Button buyRandomButton;
    public Button tradeButton;
    public Button upgradeButton;
    public Button cancelPendingButton;
    public Button finishButton;

    /// <summary>
    /// Data given to ShowForVendor; when null, ResolveVendorData falls back to the vendor's active
    /// data.
    /// </summary>
    private VisitorData _currentVendorData;
    /// <summary>
    /// Invoked by OnFinishClicked and then cleared.
    /// </summary>
    private Action _onClosedCallback;

    private void Awake()
    {
        // Found by scene search when none is assigned in the inspector; ShowForVendor repeats the
        // search if this finds nothing.
        if (vendor == null)
            vendor = FindFirstObjectByType<CardVendorController>();

        // Each listener is added only if its button is assigned; OnDestroy removes the same set.
        if (buyRandomButton != null)
            buyRandomButton.onClick.AddListener(OnBuyRandomClicked);

        if (tradeButton != null)
            tradeButton.onClick.AddListener(OnTradeClicked);

        if (upgradeButton != null)
            upgradeButton.onClick.AddListener(OnUpgradeClicked);

        if (cancelPendingButton != null)
            cancelPendingButton.onClick.AddListener(OnCancelPendingClicked);

        if (finishButton != null)
            finishButton.onClick.AddListener(OnFinishClicked);
    }

    private void OnEnable()
    {
        // Subscribing here ties the handlers to the panel being enabled, and the refresh catches
        // changes made while it was hidden.
        SubscribeVendor();
        RefreshAll();
    }

    private void OnDisable()
    {
        UnsubscribeVendor();
    }

    /// <summary>
    /// Opens the panel for one vendor visit; onClosed runs when Finish is pressed.
    /// </summary>
    public void ShowForVendor(VisitorData vendorData, Action onClosed)
    {
        _currentVendorData = vendorData;
        _onClosedCallback = onClosed;

        // The vendor is resolved before SetActive below, so if that call enables the object,
        // OnEnable subscribes to the vendor just found.
        if (vendor == null)
        {
            vendor = FindFirstObjectByType<CardVendorController>();
            if (vendor == null)
                Debug.LogWarning("[CardVendorUI] No CardVendorController found in scene.");
        }

        if (vendorNameText != null)
        {
            // Null data or a blank displayName falls back to the fixed label.
            vendorNameText.text = (vendorData != null && !string.IsNullOrWhiteSpace(vendorData.displayName))
                ? vendorData.displayName
                : "Card Vendor";
        }

        gameObject.SetActive(true);
        // Refreshes again because the object may already have been active, in which case SetActive
        // does not call OnEnable.
        RefreshAll();
    }

    private void SubscribeVendor()
    {
        if (vendor == null)
            return;

        vendor.OnPendingActionChanged += HandlePendingActionChanged;
        vendor.OnUiStateChanged += HandleVendorUiStateChanged;
    }

    private void UnsubscribeVendor()
    {
        if (vendor == null)
            return;

        // Removing a handler that is not attached is a no-op in C#, so the second call from
        // OnDestroy after OnDisable does nothing.
        vendor.OnPendingActionChanged -= HandlePendingActionChanged;
        vendor.OnUiStateChanged -= HandleVendorUiStateChanged;
    }

    private void HandlePendingActionChanged(CardVendorAction action)
    {
        RefreshAll();
    }

    private void HandleVendorUiStateChanged()
    {
        RefreshAll();
    }

    private void RefreshAll()
    {
        // Each step reads the vendor and data afresh, so the whole refresh can follow any change.
        RefreshPrices();
        RefreshMode();
        RefreshButtons();
    }

    private void RefreshPrices()
    {
        VisitorData vd = ResolveVendorData();

        if (buyPriceText != null)
            buyPriceText.text = vd != null ? Mathf.Max(0, vd.cardBuyPrice).ToString() : "-";

        if (tradePriceText != null)
            tradePriceText.text = vd != null ? Mathf.Max(0, vd.cardTradePrice).ToString() : "-";

        if (upgradePriceText != null)
            upgradePriceText.text = vd != null ? Mathf.Max(0, vd.cardUpgradePrice).ToString() : "-";
    }

    private void RefreshMode()
    {
        CardVendorAction action = vendor != null ? vendor.PendingAction : CardVendorAction.None;
        // Only a pending Trade or Upgrade waits for a card; any other action, including None,
        // keeps the main actions visible.
        bool waiting = action == CardVendorAction.Trade || action == CardVendorAction.Upgrade;

        if (mainActionsRoot != null)
            mainActionsRoot.SetActive(!waiting);

        if (waitingForCardRoot != null)
            waitingForCardRoot.SetActive(waiting);

        if (waitingText != null)
        {
            // The waiting text follows which of the two pending actions is set and is emptied
            // otherwise.
            if (action == CardVendorAction.Upgrade)
                waitingText.text = "Поднеси карту к руке вендора для улучшения.\nНужна заданная upgradedVersion.";
            else if (action == CardVendorAction.Trade)
                waitingText.text = "Поднеси карту к руке вендора для обмена.\nОн даст карту той же редкости или лучше.";
            else
                waitingText.text = "";
        }
    }

    private void RefreshButtons()
    {
        // Buy, trade and upgrade need vendor data, an idle vendor and no pending action; cancel
        // needs data, an idle vendor and a pending Trade or Upgrade; finish is blocked only while
        // the vendor is busy. E.g. a pending Trade with IsHandling false enables only cancel and
        // finish.
        bool hasVendorData = ResolveVendorData() != null;
        bool busy = vendor != null && vendor.IsHandling;
        CardVendorAction action = vendor != null ? vendor.PendingAction : CardVendorAction.None;
        bool waiting = action == CardVendorAction.Trade || action == CardVendorAction.Upgrade;

        if (buyRandomButton != null)
            buyRandomButton.interactable = hasVendorData && !busy && !waiting;

        if (tradeButton != null)
            tradeButton.interactable = hasVendorData && !busy && !waiting;

        if (upgradeButton != null)
            upgradeButton.interactable = hasVendorData && !busy && !waiting;

        if (cancelPendingButton != null)
            cancelPendingButton.interactable = hasVendorData && !busy && waiting;

        if (finishButton != null)
            finishButton.interactable = !busy;
    }

    /// <summary>
    /// Prefers the data passed to ShowForVendor, then the vendor's active data, else null.
    /// </summary>
    private VisitorData ResolveVendorData()
    {
        if (_currentVendorData != null)
            return _currentVendorData;

        if (vendor != null)
            return vendor.GetActiveVendorData();

        return null;
    }

    // -------- buttons --------

    private void OnBuyRandomClicked()
    {
        if (vendor == null)
        {
            Debug.LogWarning("[CardVendorUI] No vendor assigned.");
            return;
        }

        // A false result only skips the log; the refresh below runs either way so the buttons
        // match the vendor state.
        if (vendor.TryBuyRandomCard())
        {
            Debug.Log("[CardVendorUI] Buy random started.");
        }

        RefreshAll();
    }

    private void OnTradeClicked()
    {
        if (vendor == null)
        {
            Debug.LogWarning("[CardVendorUI] No vendor assigned.");
            return;
        }

        // Trade only sets a pending action for the vendor; the refresh updates the panel at once
        // without waiting for a vendor event.
        vendor.SetPendingAction(CardVendorAction.Trade);
        RefreshAll();
    }

    private void OnUpgradeClicked()
    {
        if (vendor == null)
        {
            Debug.LogWarning("[CardVendorUI] No vendor assigned.");
            return;
        }

        vendor.SetPendingAction(CardVendorAction.Upgrade);
        RefreshAll();
    }

    private void OnCancelPendingClicked()
    {
        if (vendor == null)
            return;

        vendor.CancelPendingAction();
        RefreshAll();
    }

    private void OnFinishClicked()
    {
        // A pending Trade or Upgrade is cancelled so it does not stay set after the panel closes.
        if (vendor != null)
            vendor.CancelPendingAction();

        // Deactivating runs OnDisable, which unsubscribes from the vendor before the callback
        // runs.
        gameObject.SetActive(false);

        try
        {
            // A throwing callback is logged, and the stored fields below are still cleared.
            _onClosedCallback?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.LogError("[CardVendorUI] onClosed callback error: " + ex);
        }

        _onClosedCallback = null;
        _currentVendorData = null;
    }

    private void OnDestroy()
    {
        if (buyRandomButton != null)
            buyRandomButton.onClick.RemoveListener(OnBuyRandomClicked);

        if (tradeButton != null)
            tradeButton.onClick.RemoveListener(OnTradeClicked);

        if (upgradeButton != null)
            upgradeButton.onClick.RemoveListener(OnUpgradeClicked);

        if (cancelPendingButton != null)
            cancelPendingButton.onClick.RemoveListener(OnCancelPendingClicked);

        if (finishButton != null)
            finishButton.onClick.RemoveListener(OnFinishClicked);

        UnsubscribeVendor();
    }
}
