using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The traders at the door. A merchant sells items (the shop panel), a card vendor sells,
/// upgrades and trades spell cards through its hand in the door, and a fixer sells upgrades of the
/// hall (comfort and its visuals in the start room, a prepared card slot on the pedestal, the trap's
/// tier, the daily visitor capacity). Bought items and the vendor's cards land on the delivery table
/// right of the door (its top at (1.4, 0.8, 5.55)). The traders come every day after the regular
/// visitors: the merchant, the card vendor, then the fixer. The merchant's and the card vendor's hand
/// shows in the door while it is ajar; Interact on it opens their panel. The fixer's panel opens with
/// the door's Open button, chain off.
/// </summary>
public static partial class Hall
{
    private static ItemSpawner itemSpawner;

    static partial void BuildMerchants()
    {
        BuildEconomy();
        BuildShopPanel();
        BuildCardVendorPanel();
        BuildFixerPanel();
        BuildFixerProgress();

        VisitorData[] traders = { BuildMerchant(), BuildCardVendor(), BuildFixer() };

        // Traders are special visitors: they take no regular place and come after the regulars.
        foreach (VisitorDay day in visitorManager.daySchedule)
            day.fixedVisitors.AddRange(traders);
    }

    // ---------------- gold and the delivery table ----------------

    private static void BuildEconomy()
    {
        Root("EconomyManager").AddComponent<EconomyManager>();

        GameObject table = Root("Delivery Table");
        table.transform.position = new Vector3(1.4f, 0.4f, 5.55f);
        Box(table, new Vector3(0.8f, 0.8f, 0.5f));

        itemSpawner = Root("Item Spawner").AddComponent<ItemSpawner>();
        itemSpawner.transform.position = new Vector3(1.4f, 1.1f, 5.55f);
        shopManager.itemSpawner = itemSpawner;
    }

    // ---------------- the merchant and the shop ----------------

    private static VisitorData BuildMerchant()
    {
        VisitorData data = Visitor("peddler", "The Peddler", VisitorBloodType.Red);
        data.isMerchant = true;
        data.handPrefab = MerchantHandPrefab("Peddler Hand");
        data.shopSlots = 5;
        data.initialUnlockedSlots = 3;
        data.maxOneTimeItemsPerDay = 1;
        data.unlockPricePerSlot = new List<int> { 0, 0, 0, 30, 45 };
        data.fixedShopItems = new List<ItemData>
        {
            Item("black_candle", "Black Candle", 20),
            Item("silver_candelabrum", "Silver Candelabrum", 150)
        };
        data.oneTimeShopPool = new List<ItemData> { Item("saints_finger", "Saint's Finger", 60) };
        data.randomShopPool = new List<ItemData>
        {
            Item("salt_pouch", "Salt Pouch", 10),
            Item("dried_nightshade", "Dried Nightshade", 15),
            Item("raven_feather", "Raven Feather", 12),
            Item("white_chalk", "White Chalk", 5)
        };
        return data;
    }

    /// <summary>
    /// An item that can be bought: a small carriable box.
    /// </summary>
    private static ItemData Item(string id, string displayName, int price)
    {
        ItemData item = ScriptableObject.CreateInstance<ItemData>();
        item.name = item.id = id;
        item.displayName = displayName;
        item.basePrice = price;
        item.prefab = SceneFile.Prefab(displayName);
        Carriable(item.prefab, Vector3.one * 0.2f);
        return item;
    }

    /// <summary>
    /// The shop panel. Each slot's buy button carries the item's name, so a slot is bought by clicking
    /// its item; a locked slot shows its unlock price on its unlock button.
    /// </summary>
    private static void BuildShopPanel()
    {
        GameObject canvas = Canvas("Shop UI");
        ShopUIController shop = canvas.AddComponent<ShopUIController>();
        shop.itemSpawner = itemSpawner;
        shop.rootPanel = Panel(canvas.transform, "Shop Panel");
        Text(shop.rootPanel.transform, "Shop Title", "Wares");
        shop.contentParent = Panel(shop.rootPanel.transform, "Shop Slots").transform;
        shop.finishButton = Button(shop.rootPanel.transform, "Finish Button", "Finish");

        GameObject slot = UiPrefab("Shop Slot");
        ShopSlotUI slotUI = slot.AddComponent<ShopSlotUI>();
        slotUI.icon = Image(slot.transform, "Icon");
        slotUI.buyButton = Button(slot.transform, "Buy Button", "");
        slotUI.nameText = slotUI.buyButton.GetComponentInChildren<TextMeshProUGUI>();
        slotUI.priceText = Text(slot.transform, "Price", "");
        slotUI.unlockButton = Button(slot.transform, "Unlock Button", "Unlock");
        slotUI.lockIcon = Image(slot.transform, "Lock Icon").gameObject;
        shop.slotPrefab = slot;

        door.shopUI = shop;
    }

    // ---------------- the card vendor ----------------

    private static VisitorData BuildCardVendor()
    {
        VisitorData data = Visitor("card_dealer", "The Card Dealer", VisitorBloodType.Red);
        data.isCardVendor = true;
        data.handPrefab = MerchantHandPrefab("Card Dealer Hand");
        data.cardBuyPrice = 40;
        data.cardTradePrice = 20;
        data.cardUpgradePrice = 30;

        // Ember Burst from the shelf upgrades into Ember Burst+. The vendor never sells the upgrade of
        // a card of its own pool (Smoke Veil+), but may trade it.
        spellCards.Find(c => c.cardId == "ember_burst").upgradedVersion =
            SpellCard("ember_burst_plus", "Ember Burst+", "Spend all your mana: the enemy burns two turns for each.", 1, 2, CardRarity.Uncommon, false);
        SpellCardData smokeVeil = SpellCard("smoke_veil", "Smoke Veil", "A veil of smoke, quietly cast.", 2, 1, CardRarity.Uncommon, false);
        smokeVeil.upgradedVersion = SpellCard("smoke_veil_plus", "Smoke Veil+", "A thicker veil of smoke.", 2, 2, CardRarity.Uncommon, false);

        data.cardVendorPool = new List<SpellCardData>
        {
            SpellCard("cinder_spark", "Cinder Spark", "A spark of cinder.", 1, 0, CardRarity.Common, false),
            smokeVeil,
            smokeVeil.upgradedVersion,
            SpellCard("void_comet", "Void Comet", "A comet out of the void.", 3, 1, CardRarity.Epic, true)
        };

        CardVendorController vendor = door.GetComponent<CardVendorController>();
        vendor.cardItemPrefab = cardItemPrefab.gameObject;
        vendor.itemSpawner = itemSpawner;
        // Cards come back out of the door onto the delivery table.
        vendor.explicitReleasePoint = Point(door.transform, "Card Release Point", new Vector3(0.5f, 1.3f, -0.45f), Vector3.right);
        return data;
    }

    /// <summary>
    /// The card vendor's panel: prices and the three actions, or, while a card is awaited, the
    /// waiting line and Cancel; Finish closes it.
    /// </summary>
    private static void BuildCardVendorPanel()
    {
        GameObject canvas = Canvas("Card Vendor UI");
        GameObject panel = Panel(canvas.transform, "Card Vendor Panel");
        CardVendorUIController ui = panel.AddComponent<CardVendorUIController>();
        ui.vendor = door.GetComponent<CardVendorController>();
        ui.vendorNameText = Text(panel.transform, "Vendor Name", "");

        ui.mainActionsRoot = Panel(panel.transform, "Main Actions");
        ui.buyRandomButton = Button(ui.mainActionsRoot.transform, "Buy Random Button", "Buy random");
        ui.buyPriceText = Text(ui.mainActionsRoot.transform, "Buy Price", "");
        ui.tradeButton = Button(ui.mainActionsRoot.transform, "Trade Button", "Trade");
        ui.tradePriceText = Text(ui.mainActionsRoot.transform, "Trade Price", "");
        ui.upgradeButton = Button(ui.mainActionsRoot.transform, "Upgrade Button", "Upgrade");
        ui.upgradePriceText = Text(ui.mainActionsRoot.transform, "Upgrade Price", "");

        ui.waitingForCardRoot = Panel(panel.transform, "Waiting For Card");
        ui.waitingText = Text(ui.waitingForCardRoot.transform, "Waiting Text", "");
        ui.cancelPendingButton = Button(ui.waitingForCardRoot.transform, "Cancel Button", "Cancel");

        ui.finishButton = Button(panel.transform, "Finish Button", "Finish");

        panel.SetActive(false);
        door.cardVendorUI = ui;
    }

    /// <summary>
    /// A trader's hand in the door: the trigger on its root receives cards; the grip under it is what
    /// the player looks at to trade.
    /// </summary>
    private static GameObject MerchantHandPrefab(string name)
    {
        GameObject prefab = SceneFile.Prefab(name);
        BoxCollider receiveTrigger = Box(prefab, new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0f, 0.1f, 0f));
        MerchantHand hand = prefab.AddComponent<MerchantHand>();
        hand.receiveTrigger = receiveTrigger;
        hand.idleVisualRoot = Child(prefab.transform, "Open Palm");
        hand.holdingVisualRoot = Child(prefab.transform, "Closed Palm");
        hand.cardHoldAnchor = Point(prefab.transform, "Card Hold", new Vector3(0f, 0.1f, 0f));

        Box(Child(prefab.transform, "Hand Grip"), new Vector3(0.2f, 0.12f, 0.25f));
        return prefab;
    }

    // ---------------- the fixer ----------------

    private static VisitorData BuildFixer()
    {
        VisitorData data = Visitor("fixer", "The Fixer", VisitorBloodType.Red);
        data.isFixerMerchant = true;
        data.fixerProfile = ScriptableObject.CreateInstance<FixerMerchantProfile>();
        data.fixerProfile.name = "Fixer Offers";
        data.fixerProfile.offers = new List<FixerOfferData>
        {
            Offer("hall_comfort", "Hall Comfort", "A warmer hall: guests pay more.", FixerOfferType.UpgradeHallComfort, 0, 20, 35, 50),
            Offer("card_slot", "Card Slot", "One more card on the pedestal.", FixerOfferType.AddPreparedCardSlot, 1, 30),
            Offer("trap_tier", "Trap Upgrade", "A better trap at the door.", FixerOfferType.UpgradeTrapSystem, 0, 25, 60),
            Offer("visitor_capacity", "More Visitors", "One more guest a day.", FixerOfferType.UpgradeDailyVisitorCapacity, 0, 20, 40)
        };
        return data;
    }

    private static FixerOfferData Offer(string id, string displayName, string description, FixerOfferType type, int maxPurchases, params int[] prices)
    {
        FixerOfferData offer = ScriptableObject.CreateInstance<FixerOfferData>();
        offer.name = offer.offerId = id;
        offer.displayName = displayName;
        offer.description = description;
        offer.offerType = type;
        offer.maxPurchases = maxPurchases;
        offer.pricesPerPurchase = new List<int>(prices);
        return offer;
    }

    /// <summary>
    /// The fixer's panel. An offer is a button showing its title, with Buy (or Sold) under it.
    /// </summary>
    private static void BuildFixerPanel()
    {
        GameObject canvas = Canvas("Fixer UI");
        FixerMerchantUIController fixerUI = canvas.AddComponent<FixerMerchantUIController>();
        fixerUI.rootPanel = Panel(canvas.transform, "Fixer Panel");
        Text(fixerUI.rootPanel.transform, "Fixer Title", "Improvements");
        fixerUI.contentParent = Panel(fixerUI.rootPanel.transform, "Fixer Offers").transform;
        fixerUI.finishButton = Button(fixerUI.rootPanel.transform, "Finish Button", "Finish");

        GameObject slot = UiPrefab("Fixer Offer");
        FixerOfferSlotUI slotUI = slot.AddComponent<FixerOfferSlotUI>();
        slotUI.icon = Image(slot.transform, "Icon");
        slotUI.buyButton = Button(Panel(slot.transform, "Buy Button"), null);
        slotUI.titleText = Text(slotUI.buyButton.transform, "Offer Title", "");
        slotUI.buyButtonText = Text(slotUI.buyButton.transform, "Buy Label", "Buy");
        slotUI.descriptionText = Text(slot.transform, "Offer Description", "");
        slotUI.priceText = Text(slot.transform, "Offer Price", "");
        fixerUI.offerSlotPrefab = slot;

        door.fixerUI = fixerUI;
    }

    /// <summary>
    /// What the fixer's offers act on besides the pedestal, the trap and the daily visitor capacity:
    /// the hall's comfort with a visual per level in the start room, and the purchases themselves.
    /// </summary>
    private static void BuildFixerProgress()
    {
        GameObject comfortRoot = Root("Hall Comfort");
        HallComfortManager hallComfort = comfortRoot.AddComponent<HallComfortManager>();
        hallComfort.levelVisuals = new List<HallComfortLevelVisual>
        {
            ComfortLevel(comfortRoot.transform, "Rug", new Vector3(0f, 0.01f, 1.5f)),
            ComfortLevel(comfortRoot.transform, "Lanterns", new Vector3(-2.5f, 2.5f, 1.5f)),
            ComfortLevel(comfortRoot.transform, "Tapestry", new Vector3(2.8f, 1.8f, 1.5f))
        };

        FixerProgressManager progress = Root("FixerProgressManager").AddComponent<FixerProgressManager>();
        SceneFile.Set(progress, "targetPedestal", spellPedestal);
        SceneFile.Set(progress, "hallComfortManager", hallComfort);
        SceneFile.Set(progress, "basePreparedCardSlots", spellPedestal.maxSlots);
    }

    private static HallComfortLevelVisual ComfortLevel(Transform parent, string name, Vector3 position)
    {
        GameObject visual = Point(parent, "Comfort " + name, position).gameObject;
        return new HallComfortLevelVisual { levelName = name, objectsToEnable = new List<GameObject> { visual } };
    }
}
