/*
 * Shows one shop slot. Init stores the parent ShopUIController and slot data, redraws, and wires
 * the buy and unlock buttons. Refresh shows either the unlock price with a lock or the item's buy
 * price, and clicks go back to the parent together with this slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopSlotUI : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI priceText;
    public Button buyButton;
    public Button unlockButton;
    public GameObject lockIcon;

    private ShopUIController _parent;
    private ShopSlotData _data;

    public void Init(ShopUIController parent, ShopSlotData data)
    {
        _parent = parent;
        _data = data;
        // Refresh runs before the listeners are attached, so the slot is drawn before it can be
        // clicked.
        Refresh();

        buyButton.onClick.RemoveAllListeners();
        buyButton.onClick.AddListener(OnBuy);

        unlockButton.onClick.RemoveAllListeners();
        unlockButton.onClick.AddListener(OnUnlock);
    }

    public void Refresh()
    {
        // An empty slot gets blank texts, a disabled buy button and a hidden unlock button and
        // lock.
        if (_data == null)
        {
            icon.sprite = null;
            nameText.text = "";
            priceText.text = "-";
            buyButton.interactable = false;
            unlockButton.gameObject.SetActive(false);
            lockIcon.SetActive(false);
            return;
        }

        // A null item gives no icon and the name "-".
        icon.sprite = _data.item?.icon;
        nameText.text = _data.item?.displayName ?? "-";

        int buyPrice = EconomyManager.Instance.GetBuyPrice(_data.item);
        // Without a parent the unlock price falls back to 50.
        int unlockPrice = _parent != null ? _parent.GetUnlockPriceForUI(_data) : 50;

        // ЗАКРЫТЫЙ СЛОТ
        if (_data.locked)
        {
            priceText.text = $"unlock {unlockPrice}";
            buyButton.interactable = false;
            unlockButton.gameObject.SetActive(true);

            lockIcon.SetActive(true);

            // The unlock label is the first TextMeshProUGUI found under the unlock button.
            unlockButton.GetComponentInChildren<TextMeshProUGUI>().text = $"Unlock ({unlockPrice})";
        }
        // ОТКРЫТЫЙ
        else
        {
            priceText.text = $"{buyPrice}";
            buyButton.interactable = true;
            unlockButton.gameObject.SetActive(false);

            lockIcon.SetActive(false);
        }
    }

    private void OnBuy()
    {
        // Passes itself so the parent can act on this slot; nothing happens without a parent.
        _parent?.RequestBuy(_data, this);
    }

    private void OnUnlock()
    {
        _parent?.RequestUnlock(_data, this);
    }
}
