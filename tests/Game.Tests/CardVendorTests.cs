/*
 * Checks the card vendor's trade, upgrade, refusal and random purchase against the shop's gold.
 * The constructor spawns a shop with 100 gold and a door carrying the vendor and a MerchantHand
 * child with a collider. It builds vendor data (buy 40, trade 20, upgrade 30, pool of one common,
 * one uncommon and one epic card), has the door receive it, and steps one frame. Bring picks the
 * action before handing over the player's card, then runs 1.5 s of frames and checks the hand is
 * empty and handling over.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What the card vendor at the door gives for the gold and the cards brought to its hand.
    /// </summary>
    public class CardVendorTests : WorldTest
    {
        /// <summary>
        /// Asset name, id and display name are all set to id, so tests identify cards by cardId.
        /// </summary>
        private static SpellCardData Spell(string id, CardRarity rarity)
        {
            var card = ScriptableObject.CreateInstance<SpellCardData>();
            card.name = card.cardId = card.displayName = id;
            card.rarity = rarity;
            return card;
        }

        private readonly ShopManager shop;
        private readonly CardVendorController vendor;
        private readonly MerchantHand hand;
        private readonly VisitorData vendorData;

        public CardVendorTests()
        {
            shop = Spawn<ShopManager>("Shop", ("startingGold", 100));

            var doorObject = new GameObject("Door");
            doorObject.AddComponent<DoorController>();
            vendor = doorObject.AddComponent<CardVendorController>();
            var cardPrefab = SceneFile.Prefab("Card");
            cardPrefab.AddComponent<CardItem>();
            vendor.cardItemPrefab = cardPrefab;

            var handObject = new GameObject("Hand");
            handObject.transform.SetParent(doorObject.transform, false);
            handObject.AddComponent<BoxCollider>();
            hand = handObject.AddComponent<MerchantHand>();

            vendorData = ScriptableObject.CreateInstance<VisitorData>();
            vendorData.name = vendorData.visitorId = vendorData.displayName = "Vendor";
            vendorData.isCardVendor = true;
            vendorData.cardBuyPrice = 40;
            vendorData.cardTradePrice = 20;
            vendorData.cardUpgradePrice = 30;
            vendorData.cardVendorPool = new List<SpellCardData>
            {
                Spell("common", CardRarity.Common), Spell("uncommon", CardRarity.Uncommon), Spell("epic", CardRarity.Epic)
            };
            doorObject.GetComponent<DoorController>().ReceiveVisitor(vendorData);
            // One frame is stepped after the door receives the vendor, before any test acts.
            PlayerLoop.Step();
        }

        /// <summary>
        /// The player's card handed to the vendor's hand while the action waits, and the sequence
        /// run out.
        /// </summary>
        private CardItem Bring(CardVendorAction action, SpellCardData data)
        {
            var card = new GameObject("Player card").AddComponent<CardItem>();
            card.cardData = data;
            // The action is set before the hand-over; with none pending the card is refused (see
            // ACardWithoutAnActionChosen_IsNotTaken).
            vendor.SetPendingAction(action);
            vendor.ReceiveCardFromPlayer(card, hand);
            // 1.5 s of frames is the time allowed for the whole sequence; the asserts after it
            // fail if the vendor is still busy or the hand still holds a card.
            PlayerLoop.Run(1.5f);
            Assert.False(vendor.IsHandling);
            Assert.Null(hand.HeldCard);
            return card;
        }

        /// <summary>
        /// Rare: the pool has no rare card, so the epic one is given and 20 gold charged (100 →
        /// 80). Legendary: nothing in the pool is higher, so the player's own card comes back and
        /// no gold is taken.
        /// </summary>
        [Theory]
        [InlineData(CardRarity.Rare, "epic", 80)]
        [InlineData(CardRarity.Legendary, "mine", 100)]
        public void Trade_WithoutACardOfTheSameRarity_GivesABetterOne_NeverAWorseOne(CardRarity rarity, string given, int gold)
        {
            Assert.Equal(given, Bring(CardVendorAction.Trade, Spell("mine", rarity)).cardData.cardId);
            Assert.Equal(gold, shop.gold);
            Assert.Equal(CardVendorAction.None, vendor.PendingAction);
        }

        [Fact]
        public void Upgrade_WithoutAnUpgradedVersion_GivesTheCardBackAsItWas()
        {
            // No upgradedVersion, so the same card returns and the 30 gold upgrade price is not
            // charged.
            Assert.Equal("mine", Bring(CardVendorAction.Upgrade, Spell("mine", CardRarity.Common)).cardData.cardId);
            Assert.Equal(100, shop.gold);
        }

        [Fact]
        public void ACardWithoutAnActionChosen_IsNotTaken()
        {
            var card = new GameObject("Player card").AddComponent<CardItem>();
            card.cardData = Spell("mine", CardRarity.Common);

            vendor.ReceiveCardFromPlayer(card, hand);

            Assert.False(vendor.IsHandling);
            Assert.Null(hand.HeldCard);
            // No parent means the card was never taken into the hand or the vendor.
            Assert.Null(card.transform.parent);
        }

        [Fact]
        public void BuyRandom_NeverSellsTheUpgradeOfACardOfThePool_AndIsRefusedWithoutTheGold()
        {
            var plain = Spell("plain", CardRarity.Common);
            plain.upgradedVersion = Spell("plain+", CardRarity.Common);
            // The upgrade is listed first, ahead of its base card, yet only plain may be sold.
            vendorData.cardVendorPool = new List<SpellCardData> { plain.upgradedVersion, plain };
            vendorData.cardBuyPrice = 20;

            // At 20 each, five buys spend exactly the 100 gold; the sixth is refused.
            for (int i = 0; i < 5; i++)
                Assert.True(vendor.TryBuyRandomCard());
            Assert.False(vendor.TryBuyRandomCard());

            Assert.Equal(0, shop.gold);
            CardItem[] bought = Object.FindObjectsByType<CardItem>(FindObjectsSortMode.None);
            // Exactly five CardItems are expected in the scene, one per purchase, all of them the
            // base card.
            Assert.Equal(5, bought.Length);
            Assert.All(bought, c => Assert.Same(plain, c.cardData));
            Assert.Contains(Logs, l => l.text.Contains("[CardVendor] Not enough gold to buy random card."));
        }
    }
}
