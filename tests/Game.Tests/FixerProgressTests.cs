/*
 * Spawns a ShopManager with gold, a FixerProgressManager and the managers an offer works on. It
 * then buys through TryBuy and reads gold, purchase count, next price and sold-out state. Offers
 * start with prices 20 and 35.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The fixer's purchases: what they cost, when they sell out, and the gold of one that cannot
    /// be applied.
    /// </summary>
    public class FixerProgressTests : WorldTest
    {
        private static FixerOfferData Offer(FixerOfferType type, bool repeatLast = false)
        {
            var offer = ScriptableObject.CreateInstance<FixerOfferData>();
            offer.name = offer.offerId = offer.displayName = type.ToString();
            offer.offerType = type;
            offer.pricesPerPurchase = new List<int> { 20, 35 };
            offer.repeatLastPriceIfExceeded = repeatLast;
            return offer;
        }

        [Theory]
        [InlineData(FixerOfferType.UpgradeDailyVisitorCapacity)]
        [InlineData(FixerOfferType.UpgradeTrapSystem)]
        [InlineData(FixerOfferType.AddPreparedCardSlot)]
        public void AnOfferThatCannotBeApplied_GivesItsGoldBack_AndIsNotCounted(FixerOfferType type)
        {
            // Fifty gold covers the first price; the setup, with no capacity upgrade levels and
            // the trap at tier 4, is expected to make each offer type fail to apply.
            var shop = Spawn<ShopManager>("Shop", ("startingGold", 50));
            Spawn<DayVisitorCapacityManager>("Capacity", ("maxUpgradeLevels", 0));
            Spawn<TrapManager>("Trap", ("trapUpgradeTier", 4));
            var fixer = Spawn<FixerProgressManager>("Fixer");
            var offer = Offer(type);

            Assert.False(fixer.TryBuy(offer));

            // A failed apply leaves gold at 50, the count at 0 and the next price at the first
            // one, 20.
            Assert.Equal(50, shop.gold);
            Assert.Equal(0, fixer.GetPurchaseCount(offer));
            Assert.Equal(20, fixer.GetNextPrice(offer));
            Assert.Contains(Logs, l => l.text.Contains("Offer apply failed. Gold refunded."));
        }

        [Theory]
        [InlineData(false, -1)]
        [InlineData(true, 35)]
        public void HallComfort_SellsOutAtItsLastVisualLevel_UnlessItsLastPriceRepeats(bool repeatLast, int price)
        {
            Spawn<ShopManager>("Shop", ("startingGold", 100));
            // Two level visuals cap comfort at 2.
            var comfort = Spawn<HallComfortManager>("Comfort", ("levelVisuals", new List<HallComfortLevelVisual> { new HallComfortLevelVisual(), new HallComfortLevelVisual() }));
            var fixer = Spawn<FixerProgressManager>("Fixer", ("hallComfortManager", comfort));
            var offer = Offer(FixerOfferType.UpgradeHallComfort, repeatLast);
            // After buys at 10 and 20 the list still holds 35. Without repeat, the capped comfort
            // makes the next price -1 and the offer sold out; with repeat it reads 35.
            offer.pricesPerPurchase = new List<int> { 10, 20, 35 };

            Assert.True(fixer.TryBuy(offer));
            Assert.True(fixer.TryBuy(offer));

            Assert.Equal(2, comfort.GetComfortLevel());
            Assert.Equal(price, fixer.GetNextPrice(offer));
            Assert.Equal(price < 0, fixer.IsSoldOut(offer));
        }
    }
}
