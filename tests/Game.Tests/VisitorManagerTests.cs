/*
 * Tests the day queue the visitor manager sends to the door. StartManager spawns a capacity
 * manager that sets the regular places per day, plus a visitor manager with no arrival delay, and
 * lets it start. Arrivals then records each visitor the door receives and dismisses it so the next
 * one is sent. The tests cover fixed visitors before random picks, special visitors outside the
 * regular count, the initial arrival block, switching days and visitors removed by the trap.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class VisitorManagerTests : WorldTest
    {
        private static VisitorData Visitor(string id, System.Action<VisitorData> setup = null)
        {
            var visitor = ScriptableObject.CreateInstance<VisitorData>();
            visitor.name = visitor.visitorId = visitor.displayName = id;
            setup?.Invoke(visitor);
            return visitor;
        }

        private static VisitorDay Day(IEnumerable<VisitorData> fixedVisitors, IEnumerable<VisitorData> randomPool) =>
            new VisitorDay { fixedVisitors = fixedVisitors.ToList(), randomPool = randomPool.ToList() };

        private static VisitorManager StartManager(DoorController door, int capacity, bool blockInitialArrivals, params VisitorDay[] days)
        {
            Spawn<DayVisitorCapacityManager>("Visitor capacity", ("baseRegularVisitorsPerDay", capacity));
            var manager = Spawn<VisitorManager>("Visitor manager",
                ("daySchedule", days.ToList()), ("door", door), ("arrivalDelay", 0f), ("blockInitialArrivals", blockInitialArrivals));
            PlayerLoop.Run(0.1f);
            return manager;
        }

        /// <summary>
        /// Every visitor the door receives, in order: each one is sent away so the next comes.
        /// </summary>
        private static List<string> Arrivals(DoorController door)
        {
            var ids = new List<string>();
            PlayerLoop.Step();
            // The guard caps the walk at 50 visitors; otherwise the loop ends when a step leaves
            // the door empty.
            for (int guard = 0; guard < 50 && door.GetCurrentVisitorData() != null; guard++)
            {
                ids.Add(door.GetCurrentVisitorData().visitorId);
                door.DismissCurrentVisitor("left");
                PlayerLoop.Step();
            }
            return ids;
        }

        /// <summary>
        /// Two fixed visitors with capacity 3 leave one pick from four. Three fixed with capacity 2
        /// leave none, yet all three still come. One fixed with capacity 10 leaves nine places, but
        /// the pool holds only two.
        /// </summary>
        [Theory]
        [InlineData(2, 4, 3, 1)]
        [InlineData(3, 2, 2, 0)]
        [InlineData(1, 2, 10, 2)]
        public void FixedVisitorsComeFirst_ThenRandomPicksFillTheRegularPlacesLeft(int fixedCount, int poolCount, int capacity, int expectedPicks)
        {
            var fixedIds = Enumerable.Range(0, fixedCount).Select(i => "F" + i).ToList();
            var poolIds = Enumerable.Range(0, poolCount).Select(i => "R" + i).ToList();
            var door = Spawn<DoorController>("Door");
            StartManager(door, capacity, false, Day(fixedIds.Select(id => Visitor(id)), poolIds.Select(id => Visitor(id))));

            var arrivals = Arrivals(door);

            Assert.Equal(fixedIds, arrivals.Take(fixedCount));
            var picks = arrivals.Skip(fixedCount).ToList();
            Assert.Equal(expectedPicks, picks.Count);
            // Picks never repeat, and all of them come from the pool.
            Assert.Equal(picks.Count, picks.Distinct().Count());
            Assert.All(picks, id => Assert.Contains(id, poolIds));
        }

        [Fact]
        public void SpecialVisitors_TakeNoRegularPlace_AndArePlacedByTheirPlacement()
        {
            var merchant = Visitor("Merchant", v => v.isMerchant = true);
            var vendor = Visitor("Vendor", v => { v.isCardVendor = true; v.specialQueuePlacement = SpecialQueuePlacement.AbsoluteIndex; v.specialQueueIndex = 0; });
            var fixer = Visitor("Fixer", v => { v.isFixerMerchant = true; v.specialQueuePlacement = SpecialQueuePlacement.AbsoluteIndex; v.specialQueueIndex = 99; });
            var guest = Visitor("Guest", v => { v.excludeFromRegularVisitorLimit = true; v.specialQueuePlacement = SpecialQueuePlacement.AbsoluteIndex; v.specialQueueIndex = 1; });
            var door = Spawn<DoorController>("Door");
            // Capacity 3 counts only A, B and one random pick. Vendor at index 0 and Guest at
            // index 1 go to the front, and Merchant, then Fixer at index 99, come last.
            StartManager(door, 3, false, Day(
                new[] { Visitor("A"), merchant, fixer, Visitor("B"), vendor },
                new[] { Visitor("R0"), guest, Visitor("R1") }));

            var arrivals = Arrivals(door);

            // Seven arrivals: Vendor, Guest, A, B, one random pick, Merchant and Fixer.
            Assert.Equal(7, arrivals.Count);
            Assert.Equal(new[] { "Vendor", "Guest", "A", "B" }, arrivals.Take(4));
            // Only one of R0 and R1 fills the last regular place.
            Assert.Contains(arrivals[4], new[] { "R0", "R1" });
            Assert.Equal(new[] { "Merchant", "Fixer" }, arrivals.Skip(5));
        }

        [Fact]
        public void FirstArrivals_WaitForTheRelease_AndAReleaseWithoutAutoCallCallsNoOne()
        {
            var door = Spawn<DoorController>("Door");
            var manager = StartManager(door, 3, true, Day(new[] { Visitor("A") }, new VisitorData[0]));
            Assert.Null(door.GetCurrentVisitorData());

            // A release without auto call sends no visitor, even after a frame.
            manager.ReleaseInitialArrivalBlock(false);
            PlayerLoop.Step();

            Assert.Null(door.GetCurrentVisitorData());
        }

        [Fact]
        public void PrepareForDay_DropsTheRestOfTheDay_AndStartsTheNewOne()
        {
            var door = Spawn<DoorController>("Door");
            var nextDay = Day(new[] { Visitor("C") }, new VisitorData[0]);
            var manager = StartManager(door, 3, false, Day(new[] { Visitor("A"), Visitor("B") }, new VisitorData[0]), nextDay);
            VisitorDay started = null;
            manager.OnDayStarted += day => started = day;

            // The new day is passed to the event, and the rest of the first day, A and B, never
            // reaches the door.
            manager.PrepareForDay(nextDay, 1);

            Assert.Same(nextDay, started);
            Assert.Equal(new[] { "C" }, Arrivals(door));
        }

        [Fact]
        public void VisitorsTakenByTheTrap_NoLongerCome()
        {
            var taken = Visitor("A");
            var trap = Spawn<TrapManager>("Trap", ("trapUpgradeTier", 1));
            // The tier-1 trap takes A before the manager starts, and the manager then skips A in
            // the schedule.
            Assert.True(trap.TryCaptureVisitor(taken));
            var door = Spawn<DoorController>("Door");

            StartManager(door, 3, false, Day(new[] { taken, Visitor("B") }, new VisitorData[0]));

            Assert.Equal(new[] { "B" }, Arrivals(door));
        }
    }
}
