/*
 * Plays the first day's traders through the hall's scripted input. MerchantHallTest sends visitors
 * away until the wanted trader is at the door, then opens its shop either through the hand in the
 * ajar door or through the chain and Open buttons, and reads the screen text it returns.
 * MerchantJobsTests then buys, unlocks, trades and upgrades, checking ShopManager's gold, lines of
 * the screen text, objects on the delivery table and logged messages. The first 20 gold purchase
 * leaves 80, so gold starts these tests at 100. A trader must be brought before its shop is
 * opened, and carrying a card begins from the view of the hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.DoorJobsTests;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The traders come after the first day's three regular visitors: the merchant, the card vendor, then the
    /// fixer. From the door (z 4.5), the hand shown in the ajar door is 12.5° right and 16° down.
    /// </summary>
    public abstract class MerchantHallTest : HallTest
    {
        /// <summary>
        /// These are the numbers of visitors sent away before each trader: the three regulars come
        /// first, so the merchant needs 3, the card vendor 4 and the fixer 5.
        /// </summary>
        protected const int Merchant = 3, CardVendor = 4, Fixer = 5;

        /// <summary>
        /// Meets the spider, then sends away the visitors before the trader.
        /// </summary>
        protected static void BringTrader(int before)
        {
            MeetTheSpider();
            SendAway(before);
        }

        protected static void SendAway(int visitors)
        {
            for (int i = 0; i < visitors; i++)
            {
                // For each visitor the player enters the door view, presses Reject Button and
                // waits 2, so the loop ends with the next visitor at the door.
                Play("key e", "wait 1");
                Press("Reject Button");
                Play("wait 2");
            }
        }

        /// <summary>
        /// At the door: peek so the hand shows, step back, look at the hand and interact with it.
        /// </summary>
        protected static string OpenByTheHand()
        {
            Play("key e", "wait 1");
            Press("Peek Button");
            // The look arguments are tenths of a degree, so 125 -160 turns 12.5° right and 16°
            // down onto the hand; the returned screen is the shop as it opens.
            return Play("wait 0.5", "key e", "wait 1", "look 125 -160", "key e", "wait 0.5", "screen");
        }

        /// <summary>
        /// At the door with the chain off, the Open button opens the fixer's offers.
        /// </summary>
        protected static string OpenTheFixer()
        {
            Play("key e", "wait 1");
            // The chain is taken off before Open is pressed.
            Press("Chain Button");
            Press("Open Button");
            return Play("wait 0.2", "screen");
        }

        /// <summary>
        /// From looking at the hand: back to the start, takes the shelf's card i (see CombatHallTest) and carries it
        /// into the hand, then lets go of it.
        /// </summary>
        protected static void CarryShelfCardToTheHand(int i)
        {
            // This is card i's yaw in tenths of a degree: 300 for card 0, 500 for card 2.
            int px = 300 + 100 * i;
            // The turns of 1800, -px and px - 1800 add up to zero (1800, -300 and -1500 for card
            // 0), so after turning around, grabbing the card and turning back, the player walks
            // toward the hand again before mouseup lets go.
            Play("look -125 160", "look 1800 0", "key w 1", $"look {-px} 0", "mousedown", $"look {px - 1800} 0", "key w 1", "mouseup", "wait 2");
        }

        protected static int Gold => ShopManager.Instance.gold;

        /// <summary>
        /// Trailing carriage returns are trimmed so whole-line comparisons also hold for CRLF text;
        /// the lines keep their screen order.
        /// </summary>
        protected static List<string> Lines(string screen, string prefix) =>
            screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(prefix)).ToList();

        /// <summary>
        /// The shop's wares in slot order, as their buy buttons show them.
        /// </summary>
        protected static List<string> Wares(string screen) =>
            Lines(screen, "button Buy Button ").Select(l => l.Substring("button Buy Button ".Length)).ToList();

        /// <summary>
        /// This is true only for an item lying free: it has no parent, sits inside the table's x
        /// bounds, is within 0.1 of its z bounds, and is at most 0.3 above its top.
        /// </summary>
        protected static bool OnTheDeliveryTable(GameObject item)
        {
            Bounds table = Find("Delivery Table").GetComponent<Collider>().bounds;
            Vector3 p = item.transform.position;
            return item.transform.parent == null && p.x > table.min.x && p.x < table.max.x && p.z > table.min.z - 0.1f && p.z < table.max.z + 0.1f
                   && p.y > table.max.y && p.y < table.max.y + 0.3f;
        }

        protected static CardItem Card(string name) => Find(name).GetComponent<CardItem>();
    }

    /// <summary>
    /// The traders: the merchant's shop, the card vendor, the fixer.
    /// </summary>
    public class MerchantJobsTests : MerchantHallTest
    {
        [Fact]
        public void TheMerchantsShop_SellsForGold_RefusesWithoutIt_UnlocksSlots_AndFinishCloses()
        {
            BringTrader(Merchant);
            string open = OpenByTheHand();
            Assert.Equal("The Peddler", The<DoorController>().GetCurrentVisitorData().displayName);
            // Three wares can be bought and two slots are locked; the five price lines are the
            // three ware prices followed by the two unlock prices.
            Assert.Equal(new[] { "\"Black Candle\"", "\"Silver Candelabrum\"", "\"Saint's Finger\"" }, Wares(open).Take(3));
            Assert.Equal(new[] { "text Price: 20", "text Price: 150", "text Price: 60", "text Price: unlock 30", "text Price: unlock 45" }, Lines(open, "text Price:"));
            Assert.Equal(2, Wares(open).Count(w => w.EndsWith("(not interactable)")));
            // The cursor is freed while the shop is open and is locked and hidden again after
            // Finish.
            Assert.Contains("cursor: None visible=True", open);

            // The 20 gold candle leaves 80 of the starting 100.
            string bought = Play("ui Black Candle", "wait 0.5", "screen");
            Assert.Equal(80, Gold);
            Assert.Contains("text Gold Text: Gold: 80", bought);
            // The bought ware appears as a clone on the delivery table, carrying the ware's item
            // data.
            Assert.True(OnTheDeliveryTable(Find("Black Candle(Clone)")));
            Assert.Equal("black_candle", Find("Black Candle(Clone)").GetComponent<DraggableObject>().itemData.id);
            // The slots close up: the candelabrum moves into the first slot and there are still
            // five buy buttons.
            List<string> refilled = Wares(bought);
            Assert.Equal(5, refilled.Count);
            Assert.Equal("\"Silver Candelabrum\"", refilled[0]);
            Assert.DoesNotContain("\"Black Candle\"", refilled);

            // At 150, the candelabrum costs more than the 80 left, so nothing is spawned and the
            // slots stay as they were.
            string refused = Play("ui Silver Candelabrum", "wait 0.5", "screen");
            Assert.Equal(80, Gold);
            Assert.True(Logged("[ShopUI] Not enough gold"));
            Assert.Null(Find("Silver Candelabrum(Clone)"));
            Assert.Equal(refilled, Wares(refused));

            // 80 − 30 leaves 50, and the remaining locked slot's 45 unlock becomes the one
            // offered.
            string unlocked = Play("ui Unlock (30)", "wait 0.5", "screen");
            Assert.Equal(50, Gold);
            Assert.Equal(1, Wares(unlocked).Count(w => w.EndsWith("(not interactable)")));
            Assert.Contains("button Unlock Button \"Unlock (45)\"", unlocked);
            Assert.DoesNotContain("Unlock (30)", unlocked);

            // Finish closes only the panel, and the Peddler is still the visitor at the door.
            string closed = Play("ui Finish", "wait 0.2", "screen");
            Assert.DoesNotContain("Buy Button", closed);
            Assert.True(Logged("[DoorController] Trade panel closed."));
            Assert.Contains("cursor: Locked visible=False", closed);
            Assert.Equal("The Peddler", The<DoorController>().GetCurrentVisitorData().displayName);

            // The hand in the ajar door holds only its own colliders, so the Reject button beside it is what a click hits.
            Play("look -125 160", "key e", "wait 1");
            Press("Reject Button");
            Assert.True(Logged("[DoorController] The Peddler was sent away."));
        }

        [Fact]
        public void TheStockStaysForTheDay_IsMadeAnewTheNextDay_AndAOneTimeItemIsGoneForGood()
        {
            BringTrader(Merchant);
            OpenByTheHand();
            // Saint's Finger costs 60 (100 − 60 = 40); pressing e after Finish, with the view
            // still on the hand, reopens the shop.
            List<string> stock = Wares(Play("ui Saint's Finger", "wait 0.5", "ui Finish", "wait 0.2", "key e", "wait 0.5", "screen"));
            Assert.Equal(40, Gold);
            Assert.DoesNotContain("\"Saint's Finger\"", stock);

            // A second reopening on the same day shows the same list, so the stock is not made
            // again for each opening.
            Assert.Equal(stock, Wares(Play("ui Finish", "wait 0.2", "key e", "wait 0.5", "screen")));

            // The next day starts as DayCycleManager starts it.
            var visitors = VisitorManager.Instance;
            Play("ui Finish", "look -125 160");
            // The day index is 1 with the schedule's second entry, and the day's three regulars
            // are then sent away so the merchant returns.
            visitors.PrepareForDay(visitors.daySchedule[1], 1);
            Play("wait 2");
            SendAway(Merchant);
            List<string> nextDay = Wares(OpenByTheHand());

            // The next day's stock is made anew, yet the one-time Saint's Finger that was sold
            // does not come back.
            Assert.Equal(new[] { "\"Black Candle\"", "\"Silver Candelabrum\"" }, nextDay.Take(2));
            Assert.Equal(5, nextDay.Count);
            Assert.DoesNotContain("\"Saint's Finger\"", nextDay);
        }

        [Fact]
        public void FinishingDuringThePurchaseFade_ReopensTheShopWithItsWaresShowing()
        {
            BringTrader(Merchant);
            OpenByTheHand();

            // Finish comes only 0.1 s after the purchase, while the fade is still running; the
            // other tests wait 0.5 s instead.
            string reopened = Play("ui Black Candle", "wait 0.1", "ui Finish", "wait 0.2", "key e", "wait 0.5", "screen");

            Assert.Equal(5, Wares(reopened).Count);
            // Reopening must not leave the content faded, so the CanvasGroup alpha is back at 1.
            Assert.Equal(1f, The<ShopUIController>().contentParent.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void TheCardVendorsBuyRandom_TakesThePrice_AndTheHandBringsOutACardOfItsPool()
        {
            BringTrader(CardVendor);
            string open = OpenByTheHand();
            Assert.Contains("text Vendor Name: The Card Dealer", open);
            Assert.Contains("text Buy Price: 40", open);
            Assert.Contains("text Trade Price: 20", open);
            Assert.Contains("text Upgrade Price: 30", open);

            // The random card takes 40 of the 100 gold, and the button stays non-interactable
            // until the card arrives.
            Play("ui Buy random");
            Assert.Equal(60, Gold);
            Assert.Contains("button Buy Random Button \"Buy random\" (not interactable)", Play("screen"));

            // After 2 s a Spell Card clone from the three-card pool is on the delivery table and
            // the button works again.
            string after = Play("wait 2", "screen");
            CardItem bought = Card("Spell Card(Clone)");
            Assert.Contains(bought.cardData.displayName, new[] { "Cinder Spark", "Smoke Veil", "Void Comet" });
            Assert.True(OnTheDeliveryTable(bought.gameObject));
            Assert.Contains("text Gold Text: Gold: 60", after);
            Assert.Equal(new[] { "button Buy Random Button \"Buy random\"" }, Lines(after, "button Buy Random Button"));
        }

        [Theory]
        [InlineData("Upgrade", 0, "Ember Burst", "Ember Burst+", 70)]
        [InlineData("Trade", 2, "Ash Whisper", "Cinder Spark", 80)]
        public void UpgradeAndTrade_WaitForACardDroppedIntoTheHand_AndGiveItBackChanged(string action, int shelfCard, string card, string becomes, int goldAfter)
        {
            BringTrader(CardVendor);
            OpenByTheHand();
            // Choosing an action starts a wait: a waiting text and a Cancel button replace the
            // action buttons.
            string waiting = Play("ui " + action, "screen");
            Assert.Contains("text Waiting Text:", waiting);
            Assert.Contains("button Cancel Button \"Cancel\"", waiting);
            Assert.DoesNotContain("Trade Button", waiting);

            CarryShelfCardToTheHand(shelfCard);

            // The card keeps its object name, "Card " plus its old name, while its data and title
            // change, so it is found by the old name. Upgrade costs 30 (100 → 70) and Trade costs
            // 20 (100 → 80).
            CardItem given = Card("Card " + card);
            Assert.Equal(becomes, given.cardData.displayName);
            Assert.Equal(becomes, given.titleText.text);
            Assert.Equal(goldAfter, Gold);
            Assert.True(OnTheDeliveryTable(given.gameObject));
            Assert.Contains("button Trade Button \"Trade\"", Play("screen"));
        }

        [Fact]
        public void CancelAndFinish_CloseTheWait_AndTheHandTakesNoCardThen()
        {
            BringTrader(CardVendor);
            OpenByTheHand();
            // Cancel ends the wait before any card is carried, so the card dropped next stays
            // unchanged and no gold is taken.
            string canceled = Play("ui Upgrade", "ui Cancel", "screen");
            Assert.Contains("button Upgrade Button \"Upgrade\"", canceled);
            Assert.DoesNotContain("Waiting Text", canceled);

            CarryShelfCardToTheHand(0);
            Assert.Equal("Ember Burst", Card("Card Ember Burst").cardData.displayName);
            Assert.Equal(100, Gold);

            // The player looks back at the hand, reopens the shop and starts a Trade wait, then
            // closes it with Finish instead of Cancel.
            Play("look 125 -160", "key e", "wait 0.5", "ui Trade");
            string closed = Play("ui Finish", "screen");
            Assert.DoesNotContain("Vendor Name", closed);
            Assert.DoesNotContain("Finish", closed);
            Assert.False(Find("Card Vendor UI").transform.Find("Card Vendor Panel").gameObject.activeSelf);
            // Finish also clears the pending action, not just the panel.
            Assert.Equal(CardVendorAction.None, The<CardVendorController>().PendingAction);
            Assert.True(Logged("[DoorController] Trade panel closed."));
        }

        [Fact]
        public void NotEnoughGold_IsRefused()
        {
            BringTrader(CardVendor);
            OpenByTheHand();
            // Two random cards at 40 each bring the gold from 100 to 60 to 20.
            Play("ui Buy random", "wait 2", "ui Buy random", "wait 2");
            Assert.Equal(20, Gold);

            // The third is refused with 20 left, so only two Spell Card clones exist.
            Play("ui Buy random", "wait 2");
            Assert.Equal(20, Gold);
            Assert.True(Logged("[CardVendor] Not enough gold to buy random card."));
            Assert.Equal(2, Object.FindObjectsByType<CardItem>(FindObjectsSortMode.None).Count(c => c.name == "Spell Card(Clone)"));

            // The 30 gold upgrade is refused as well, and the dropped card comes back unchanged.
            Play("ui Upgrade");
            CarryShelfCardToTheHand(0);
            Assert.Equal("Ember Burst", Card("Card Ember Burst").cardData.displayName);
            Assert.Equal(20, Gold);
            Assert.True(Logged("[CardVendor] Not enough gold for upgrade."));
        }

        [Fact]
        public void TheFixersOffers_EachDoWhatTheyUpgrade_ForTheirPrice_AndFinishCloses()
        {
            BringTrader(Fixer);
            string open = OpenTheFixer();
            // The offer prices of 20, 30, 25 and 20 add up to 95, so buying each one once leaves 5
            // of the 100.
            Assert.Equal(new[] { "text Offer Price: 20", "text Offer Price: 30", "text Offer Price: 25", "text Offer Price: 20" }, Lines(open, "text Offer Price:"));
            // The Hall Comfort rug starts inactive; comfort level 1 shows it but not yet the
            // lanterns.
            Assert.False(Find("Hall Comfort").transform.Find("Comfort Rug").gameObject.activeSelf);

            Play("ui Hall Comfort");
            Assert.Equal(1, HallComfortManager.Instance.GetComfortLevel());
            Assert.True(Find("Comfort Rug").activeSelf);
            Assert.False(Find("Hall Comfort").transform.Find("Comfort Lanterns").gameObject.activeSelf);

            Play("ui Card Slot");
            Assert.Equal(4, The<SpellPedestal>().maxSlots);

            int tier = TrapManager.Instance.TrapUpgradeTier;
            Play("ui Trap Upgrade");
            Assert.Equal(tier + 1, TrapManager.Instance.TrapUpgradeTier);
            Assert.True(TrapManager.Instance.IsTrapUnlocked());

            string bought = Play("ui More Visitors", "screen");
            // More Visitors raises the day's regular visitors from the first day's three to four.
            Assert.Equal(4, DayVisitorCapacityManager.Instance.CurrentRegularVisitorsPerDay);
            Assert.Equal(5, Gold);
            Assert.Contains("text Gold Text: Gold: 5", bought);

            // The trap's last upgrade reaches its top tier: the offer is sold out then.
            ShopManager.Instance.gold = 60;
            // The next trap upgrade costs all of the 60 set above, leaving 0.
            string top = Play("ui Trap Upgrade", "screen");
            Assert.Equal(4, TrapManager.Instance.TrapUpgradeTier);
            Assert.Equal(0, Gold);
            Assert.Contains("text Offer Price: SOLD OUT", top);
            Assert.Contains("button Buy Button \"Trap Upgrade\" (not interactable)", top);

            string closed = Play("ui Finish", "wait 0.2", "screen");
            Assert.DoesNotContain("Offer Title", closed);
            Assert.True(Logged("[DoorController] Trade panel closed."));
            // Closing leaves the player in the door interaction state.
            Assert.IsType<PlayerDoorInteractionState>(The<PlayerStateMachine>().CurrentState);
        }
    }
}
