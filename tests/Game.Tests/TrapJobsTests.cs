/*
 * Hall tests of the trap as the player meets it: the notice board text read through
 * Play("screen"), the lever visuals found by name, and the door's trap button. The first test
 * follows one capture from the board to the lever and on to a full trap. The theory checks that
 * each refused case leaves the visitor at the door, the slot count and the lever as they were.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The trap: the lever, the door's trap button, the contract and its notice board.
    /// </summary>
    public class TrapJobsTests : HallTest
    {
        /// <summary>
        /// Shown reports whether an object of that name is found in the hall.
        /// </summary>
        private static bool Shown(string name) => Find(name) != null;

        [Fact]
        public void TheTrap_TakesAVisitorTheLeverRisesFor_MarksTheContractOnTheBoard_AndThenIsFull()
        {
            string board = Play("screen");
            Assert.Contains("text Trap Title: Contract: Red Blood and Horns", board);
            Assert.Contains("text Condition 1: Catch a Red blood creature", board);
            Assert.Contains("text Trap Slot 1: Slot", board);
            // With one condition and one slot, the board has no second condition, no second slot
            // and no filled marks yet.
            foreach (string hidden in new[] { "Condition 2", "Trap Slot 2", "Caught", "[x]" })
                Assert.DoesNotContain(hidden, board);
            Assert.True(Shown("Lever Neutral"));

            DoorJobsTests.MeetTheSpider();
            var door = The<DoorController>();
            VisitorData vera = door.GetCurrentVisitorData();
            // After the key press and a second's wait, the test expects the lever raised for this
            // visitor.
            Play("key e", "wait 1");
            Assert.True(Shown("Lever Raised") && !Shown("Lever Neutral"));

            DoorJobsTests.Press("Trap Button");
            Assert.True(Logged("[TrapManager] Captured visitor: Old Vera. matched=0"));
            Assert.True(Logged("[DoorController] Old Vera was taken by the trap."));
            Assert.True(door.IsFree);
            Assert.True(The<TrapManager>().IsVisitorPermanentlyRemoved(vera));
            Assert.True(Shown("Lever Down") && !Shown("Lever Raised"));
            // The capture is expected to tick condition 1 and fill the only slot.
            string marked = Play("screen");
            Assert.Contains("text Condition 1 Check: [x]", marked);
            Assert.Contains("text Trap Slot 1 Filled: Caught", marked);

            // After 2.5 s the next visitor is at the door and the lever is back at neutral.
            Play("wait 2.5");
            Assert.Equal("The Pale Guest", door.GetCurrentVisitorData().displayName);
            Assert.True(Shown("Lever Neutral"));
            Play("key e", "wait 1");
            DoorJobsTests.Press("Trap Button");
            Assert.Contains("text Door Status: The trap cannot take this visitor.", Play("screen"));
            Assert.Equal("The Pale Guest", door.GetCurrentVisitorData().displayName);
            // The refused press leaves the filled slot count at one.
            Assert.Equal(1, The<TrapManager>().GetFilledSlotsCount());
        }

        [Theory]
        [InlineData("merchant")]
        [InlineData("flyer")]
        [InlineData("caught before")]
        [InlineData("trap full")]
        public void TheTrap_RefusesTradersFlyersAVisitorCaughtBefore_AndAFullTrap(string situation)
        {
            DoorJobsTests.MeetTheSpider();
            var trap = The<TrapManager>();
            var door = The<DoorController>();
            VisitorData vera = door.GetCurrentVisitorData();
            // Each flag is set only in its own situation, so in the other cases Vera is neither
            // merchant nor flyer.
            vera.isMerchant = situation == "merchant";
            vera.canFly = situation == "flyer";
            if (situation == "caught before")
            {
                // Two slots from tier 4, so only the earlier catch stands in the way.
                trap.TryUpgradeTrapTier();
                trap.TryUpgradeTrapTier();
                // Catching Vera directly through the trap leaves her at the door, so the button
                // press is a second attempt on her.
                trap.TryCaptureVisitor(vera);
            }
            if (situation == "trap full")
                trap.TryCaptureVisitor(VisitorManager.Instance.daySchedule[0].fixedVisitors[1]);
            // Recorded after any setup catch, so the last count check proves the press added none.
            int filled = trap.GetFilledSlotsCount();

            Play("key e", "wait 1");
            Assert.True(Shown("Lever Neutral") && !Shown("Lever Raised"));
            DoorJobsTests.Press("Trap Button");

            Assert.Contains("text Door Status: The trap cannot take this visitor.", Play("screen"));
            Assert.Same(vera, door.GetCurrentVisitorData());
            Assert.Equal(filled, trap.GetFilledSlotsCount());
            // The lever must not drop for a refused visitor.
            Assert.False(Shown("Lever Down"));
        }
    }
}
