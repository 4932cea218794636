/*
 * Shows a fixer merchant's shop. OpenForFixer checks that the visitor is a fixer with a profile,
 * opens the panel and builds one FixerOfferSlotUI per offer under contentParent. A slot's buy
 * click comes back through RequestBuy, which hands the purchase to FixerProgressManager and then
 * refreshes every slot's price and state. Finish hides the panel, calls the stored close callback
 * and clears the fixer and callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FixerMerchantUIController : MonoBehaviour
{
    [Header("UI")]
    public GameObject rootPanel;
    public Transform contentParent;
    public GameObject offerSlotPrefab;
    public Button finishButton;

    [Header("Debug")]
    [SerializeField] private VisitorData currentFixer;

    private Action onClosedCallback;
    /// <summary>
    /// Filled by BuildSlots and read by RefreshAllSlots; cleared and rebuilt on each open.
    /// </summary>
    private readonly List<FixerOfferSlotUI> slotUIs = new List<FixerOfferSlotUI>();

    private void Awake()
    {
        if (rootPanel != null)
            rootPanel.SetActive(false);

        if (finishButton != null)
        {
            // Removes listeners added from script before attaching OnFinish, so OnFinish is the
            // only one added in code.
            finishButton.onClick.RemoveAllListeners();
            finishButton.onClick.AddListener(OnFinish);
        }
    }

    public void OpenForFixer(VisitorData fixerData, Action onClosed)
    {
        currentFixer = fixerData;
        onClosedCallback = onClosed;

        // Each failed check logs and returns before the panel opens, leaving any old slots as they
        // were.
        if (fixerData == null)
        {
            Debug.LogWarning("[FixerMerchantUI] OpenForFixer called with null fixerData.");
            return;
        }

        if (!fixerData.isFixerMerchant)
        {
            Debug.LogWarning("[FixerMerchantUI] Visitor is not marked as fixer merchant: " + fixerData.displayName);
            return;
        }

        if (fixerData.fixerProfile == null)
        {
            Debug.LogWarning("[FixerMerchantUI] Fixer profile missing for: " + fixerData.displayName);
            return;
        }

        // The object is activated in case Hide left it off.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if (rootPanel != null)
            rootPanel.SetActive(true);

        BuildSlots();

        Debug.Log("[FixerMerchantUI] Opened for fixer: " + fixerData.displayName);
    }

    public void Hide()
    {
        if (rootPanel != null)
            rootPanel.SetActive(false);

        gameObject.SetActive(false);
    }

    public void RequestBuy(FixerOfferData offer)
    {
        if (offer == null)
            return;

        if (FixerProgressManager.Instance == null)
        {
            Debug.LogError("[FixerMerchantUI] FixerProgressManager missing.");
            return;
        }

        // A failed purchase, whether sold out, short of gold or an effect that could not apply,
        // leaves the slots unchanged.
        if (!FixerProgressManager.Instance.TryBuy(offer))
        {
            Debug.Log("[FixerMerchantUI] Purchase failed.");
            return;
        }

        // Every slot is refreshed, not only the bought one, because each slot reads its price and
        // sold-out state from FixerProgressManager.
        RefreshAllSlots();
    }

    private void BuildSlots()
    {
        if (contentParent == null || offerSlotPrefab == null)
        {
            Debug.LogWarning("[FixerMerchantUI] contentParent or offerSlotPrefab not assigned.");
            return;
        }

        // Children are destroyed from the end; Destroy takes effect at the end of the frame, so
        // the old objects still exist until then.
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }

        slotUIs.Clear();

        // With no offers the panel stays open and empty.
        if (currentFixer == null || currentFixer.fixerProfile == null || currentFixer.fixerProfile.offers == null)
            return;

        for (int i = 0; i < currentFixer.fixerProfile.offers.Count; i++)
        {
            var offer = currentFixer.fixerProfile.offers[i];
            if (offer == null)
                continue;

            GameObject go = Instantiate(offerSlotPrefab, contentParent);
            FixerOfferSlotUI slot = go.GetComponent<FixerOfferSlotUI>();

            // An instance without the component stays under contentParent but is not tracked, so
            // RefreshAllSlots never reaches it.
            if (slot == null)
            {
                Debug.LogError("[FixerMerchantUI] offerSlotPrefab missing FixerOfferSlotUI.");
                continue;
            }

            slot.Init(this, offer);
            slotUIs.Add(slot);
        }
    }

    private void RefreshAllSlots()
    {
        for (int i = 0; i < slotUIs.Count; i++)
        {
            if (slotUIs[i] != null)
                slotUIs[i].Refresh();
        }
    }

    private void OnFinish()
    {
        Hide();

        try
        {
            onClosedCallback?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.LogError("[FixerMerchantUI] Exception in close callback: " + ex);
        }
        finally
        {
            // The finally block clears state even if the callback throws.
            onClosedCallback = null;
            currentFixer = null;
        }
    }
}
