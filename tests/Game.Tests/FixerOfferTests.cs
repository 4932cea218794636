using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FixerOfferTests : WorldTest
    {
        private static FixerOfferData Offer(string prices, bool repeatLast = false, int maxPurchases = 0)
        {
            var offer = ScriptableObject.CreateInstance<FixerOfferData>();
            offer.pricesPerPurchase = prices.Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            offer.repeatLastPriceIfExceeded = repeatLast;
            offer.maxPurchases = maxPurchases;
            return offer;
        }

        [Theory]
        [InlineData("40,70,110", false, 1, 70)]
        [InlineData("40,70,110", false, -3, 40)]
        [InlineData("40,70,110", false, 3, -1)]
        [InlineData("40,70,110", true, 5, 110)]
        [InlineData("", false, 4, 50)]
        public void PriceForPurchase_FollowsTheListThenSellsOutOrRepeatsTheLast(string prices, bool repeatLast, int purchaseIndex, int expected)
        {
            Assert.Equal(expected, Offer(prices, repeatLast).GetPriceForPurchaseIndex(purchaseIndex));
        }

        [Theory]
        [InlineData(3, 2, false)]
        [InlineData(3, 3, true)]
        [InlineData(0, 99, false)]
        public void HasReachedMax_AtTheLimit_NeverWithoutOne(int maxPurchases, int purchases, bool expected)
        {
            Assert.Equal(expected, Offer("40", maxPurchases: maxPurchases).HasReachedMax(purchases));
        }
    }
}
