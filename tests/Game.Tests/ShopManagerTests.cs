/*
 * Tests how ShopManager builds and changes a merchant's stock. Slots are filled from the fixed,
 * then one-time, then random pools. Buying shifts items left and refills on the right. Unlocked
 * flags stay with their slot. Unlock prices have a rule past the merchant's own list. Items are
 * named by pool letter and number, so Kinds reads each slot's source from the first letter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The merchant's daily stock: how it is made, refilled on a purchase, and what a one-time item
    /// leaves behind.
    /// </summary>
    public class ShopManagerTests : WorldTest
    {
        private static ItemData Item(string key)
        {
            var item = ScriptableObject.CreateInstance<ItemData>();
            item.name = item.id = item.displayName = key;
            return item;
        }

        private static List<ItemData> Items(string prefix, int count) =>
            Enumerable.Range(1, count).Select(i => Item(prefix + i)).ToList();

        /// <summary>
        /// unlocked defaults to 2, which is why the first test expects only the first two flags to
        /// be set.
        /// </summary>
        private static VisitorData Merchant(string id, int slots, int fixedItems, int oneTime, int oneTimeLimit, int random, int unlocked = 2)
        {
            var merchant = ScriptableObject.CreateInstance<VisitorData>();
            merchant.name = merchant.visitorId = merchant.displayName = id;
            merchant.isMerchant = true;
            merchant.shopSlots = slots;
            merchant.initialUnlockedSlots = unlocked;
            merchant.fixedShopItems = Items("F", fixedItems);
            merchant.oneTimeShopPool = Items("O", oneTime);
            merchant.maxOneTimeItemsPerDay = oneTimeLimit;
            merchant.randomShopPool = Items("R", random);
            return merchant;
        }

        /// <summary>
        /// Each slot by the pool its item came from (F, O, R), "-" for an empty one.
        /// </summary>
        private static string Kinds(ShopManager.MerchantShopState state) =>
            string.Concat(state.items.Select(i => i == null ? "-" : i.name.Substring(0, 1)));

        private static ShopManager Shop()
        {
            var shop = Spawn<ShopManager>("Shop");
            Spawn<VisitorManager>("Visitors");
            // One step lets both spawned components start before the shop is used.
            PlayerLoop.Step();
            return shop;
        }

        /// <summary>
        /// Row 1: six slots take 2 fixed, 2 of 3 one-time (limit 2) and the single random, giving
        /// FFOORR. Row 2 leaves three empty slots. Row 3 fits only the first fixed item.
        /// </summary>
        [Theory]
        [InlineData(6, 2, 3, 2, 1, "FFOORR")]
        [InlineData(4, 1, 0, 1, 0, "F---")]
        [InlineData(1, 2, 1, 1, 3, "F")]
        [InlineData(3, 0, 2, 5, 2, "OOR")]
        public void TheStock_IsFixedItems_ThenOneTimeItemsUpToTheLimit_ThenRandomOnes_PaddedToTheSlots(int slots, int fixedItems, int oneTime, int limit, int random, string kinds)
        {
            var shop = Shop();

            var state = shop.GetOrCreateMerchantState(Merchant("m", slots, fixedItems, oneTime, limit, random));

            Assert.Equal(kinds, Kinds(state));
            // Flags are true for indices below 2 and false after; with one slot only index 0
            // exists.
            Assert.Equal(state.items.Select((_, i) => i < 2), state.unlockedFlags);
        }

        [Fact]
        public void BuyingASlot_ShiftsTheRestLeft_AndRefillsOnTheRight_WithAOneTimeItemOnlyBelowTheLimit()
        {
            var shop = Shop();
            // 4 slots, 1 fixed, 2 one-time items with a limit of 1, and 3 random items start as
            // FORR.
            var merchant = Merchant("m", 4, 1, 2, 1, 3);
            var state = shop.GetOrCreateMerchantState(merchant);
            List<ItemData> before = state.items.ToList();

            Assert.Same(before[0], shop.BuyFromSlot("m", 0));
            Assert.Equal(before.Skip(1), state.items.Take(3));
            // Buying the fixed item leaves one O in stock, which is already the limit, so the
            // refill is random: ORRR.
            Assert.Equal("ORRR", Kinds(state));

            ItemData oneTime = shop.BuyFromSlot("m", 0);
            // With the one-time item sold, none is left in stock, so the refill is a one-time item
            // again, and a different one from the item just bought.
            Assert.Equal("RRRO", Kinds(state));
            Assert.NotSame(oneTime, state.items[3]);
        }

        [Fact]
        public void AnOpenedSlotKeepsItsPlace_SoAPurchaseMovesAWareIntoIt()
        {
            var shop = Shop();
            // Only slot 0 starts unlocked. Unlocking slot 2 succeeds once, and a second unlock
            // returns false.
            var state = shop.GetOrCreateMerchantState(Merchant("m", 4, 0, 0, 0, 6, unlocked: 1));
            Assert.True(shop.UnlockSlot("m", 2));
            Assert.False(shop.UnlockSlot("m", 2));
            ItemData third = state.items[2];

            shop.BuyFromSlot("m", 0);

            // Flags do not move with the items: slot 2 stays unlocked while its item shifts into
            // slot 1.
            Assert.Equal(new[] { true, false, true, false }, state.unlockedFlags);
            Assert.Same(third, state.items[1]);
        }

        [Fact]
        public void TheUnlockPrice_OfASlotPastTheMerchantsPrices_Is50And25MorePerSlot()
        {
            var shop = Shop();
            var merchant = Merchant("m", 5, 0, 0, 0, 5);
            merchant.unlockPricePerSlot = new List<int> { 0, 0, 0, 30, 45 };

            // Slot index 5 is past the five listed prices. With 50 passed as the base, 175 = 50 +
            // 25 × 5.
            Assert.Equal(175, shop.GetUnlockPriceForSlot(merchant, 5, 50));
        }
    }
}
