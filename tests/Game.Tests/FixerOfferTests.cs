/*
 * Checks GetPriceForPurchaseIndex on price lists parsed from comma text: a negative index gets the
 * first price, and one past the list gets -1, or the last price when it repeats. An empty list
 * gets 50.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FixerOfferTests : WorldTest
    {
        private static FixerOfferData Offer(string prices, bool repeatLast)
        {
            var offer = ScriptableObject.CreateInstance<FixerOfferData>();
            // RemoveEmptyEntries turns "" into an empty list; int.Parse would throw on the empty
            // piece.
            offer.pricesPerPurchase = prices.Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            offer.repeatLastPriceIfExceeded = repeatLast;
            return offer;
        }

        [Theory]
        [InlineData("40,70,110", false, -3, 40)]
        [InlineData("40,70,110", false, 3, -1)]
        [InlineData("40,70,110", true, 5, 110)]
        [InlineData("", false, 4, 50)]
        public void PriceForPurchase_IsTheFirstBelowZero_PastTheListSoldOutOrTheLastRepeated_And50WithoutAList(string prices, bool repeatLast, int purchaseIndex, int expected)
        {
            Assert.Equal(expected, Offer(prices, repeatLast).GetPriceForPurchaseIndex(purchaseIndex));
        }
    }
}
