/*
 * Checks the shop rules behind the job tests, using the same input helpers: locked wares and
 * unlocks that cost too much in the merchant's shop, and rising prices, sell-outs and refused
 * purchases among the fixer's offers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rules the traders' jobs rest on, driven from the Player.
    /// </summary>
    public class MerchantRulesTests : MerchantHallTest
    {
        [Fact]
        public void ALockedWare_CannotBeBought_AndAnUnlockWithoutTheGoldLeavesItLocked()
        {
            BringTrader(Merchant);
            OpenByTheHand();
            string locked = Play("screen");
            // This takes the last locked ware; Split('"')[1] is the name between the quotes of its
            // button text.
            string lockedWare = Wares(locked).Last(w => w.EndsWith("(not interactable)"));
            // Clicking the locked ware reports the button's state instead of buying it.
            Assert.StartsWith("button not interactable", Play("ui " + lockedWare.Split('"')[1]));

            // Saint's Finger at 60 and the first unlock at 30 leave 10 of the 100.
            Play("ui Saint's Finger", "wait 0.5", "ui Unlock (30)", "wait 0.5");
            Assert.Equal(10, Gold);

            // 45 is more than the 10 left, so one ware stays locked and Unlock (45) is still
            // offered.
            string refused = Play("ui Unlock (45)", "wait 0.5", "screen");
            Assert.Equal(10, Gold);
            Assert.True(Logged("[ShopUI] Not enough gold to unlock"));
            Assert.Contains("button Unlock Button \"Unlock (45)\"", refused);
            Assert.Single(Wares(refused), w => w.EndsWith("(not interactable)"));
        }

        [Fact]
        public void AFixerOffer_ShowsItsNextPriceAfterAPurchase_SellsOutAtItsLimit_AndNothingIsBoughtWithoutTheGold()
        {
            BringTrader(Fixer);
            OpenTheFixer();

            // Hall Comfort at 20 and Card Slot at 30 leave 50; the comfort offer's next price is
            // 35 and the card slot sells out after one purchase.
            string afterOne = Play("ui Hall Comfort", "ui Card Slot", "screen");
            Assert.Equal(new[] { "text Offer Price: 35", "text Offer Price: SOLD OUT", "text Offer Price: 25", "text Offer Price: 20" }, Lines(afterOne, "text Offer Price:"));
            Assert.Contains("button Buy Button \"Card Slot\" (not interactable)", afterOne);
            Assert.Equal(3, Lines(afterOne, "text Buy Label: Buy").Count);
            Assert.Single(Lines(afterOne, "text Buy Label: Sold"));
            Assert.Equal(50, Gold);

            // 35 from 50 leaves 15, and the third comfort level then costs 50, so it is refused
            // and the level stays at 2.
            Play("ui Hall Comfort");
            Assert.Equal(15, Gold);
            string refused = Play("ui Hall Comfort", "screen");
            Assert.Equal(15, Gold);
            Assert.Equal(2, HallComfortManager.Instance.GetComfortLevel());
            Assert.True(Logged("[FixerMerchantUI] Purchase failed."));
            Assert.Contains("text Offer Price: 50", refused);
        }
    }
}
