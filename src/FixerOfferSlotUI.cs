/*
 * Shows one fixer offer in the merchant list. Init links the slot to its owning
 * FixerMerchantUIController and offer and wires the buy button, and Refresh redraws icon, texts
 * and price from FixerProgressManager. A click is handed back to the owner, which refreshes all
 * slots after a purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FixerOfferSlotUI : MonoBehaviour
{
    [Header("UI")]
    public Image icon;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI priceText;
    public Button buyButton;
    public TextMeshProUGUI buyButtonText;

    private FixerMerchantUIController parent;
    private FixerOfferData offer;

    public void Init(FixerMerchantUIController owner, FixerOfferData data)
    {
        parent = owner;
        offer = data;

        if (buyButton != null)
        {
            // Listeners are cleared so a re-initialised slot calls OnBuyClicked once per click.
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(OnBuyClicked);
        }

        Refresh();
    }

    public void Refresh()
    {
        // Without an offer the slot shows placeholders and cannot be bought.
        if (offer == null)
        {
            if (icon != null) icon.sprite = null;
            if (titleText != null) titleText.text = "-";
            if (descriptionText != null) descriptionText.text = "";
            if (priceText != null) priceText.text = "-";
            if (buyButton != null) buyButton.interactable = false;
            if (buyButtonText != null) buyButtonText.text = "Buy";
            return;
        }

        if (icon != null)
            icon.sprite = offer.icon;

        if (titleText != null)
            titleText.text = offer.displayName;

        if (descriptionText != null)
            descriptionText.text = offer.description ?? "";

        // With no FixerProgressManager the price is -1, so the slot reads as sold out.
        int nextPrice = FixerProgressManager.Instance != null
            ? FixerProgressManager.Instance.GetNextPrice(offer)
            : -1;

        // Any negative price shows SOLD OUT: a reached cap, a price list that ran out, or hall
        // comfort at its visual max.
        if (nextPrice < 0)
        {
            if (priceText != null) priceText.text = "SOLD OUT";
            if (buyButton != null) buyButton.interactable = false;
            if (buyButtonText != null) buyButtonText.text = "Sold";
            return;
        }

        if (priceText != null)
            priceText.text = nextPrice.ToString();

        if (buyButton != null)
            buyButton.interactable = true;

        if (buyButtonText != null)
            buyButtonText.text = "Buy";
    }

    private void OnBuyClicked()
    {
        if (parent == null)
            return;

        // The slot does not redraw itself here; the owner refreshes it after a successful buy.
        parent.RequestBuy(offer);
    }
}
