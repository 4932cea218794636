using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SeatingManagerTests : WorldTest
    {
        private readonly List<SeatSlot> slots = new List<SeatSlot>();

        /// <summary>One slot per entry, in order; front marks a front-row slot, seat a placed seat.</summary>
        private SeatingManager StartHall(params (bool front, bool seat)[] layout)
        {
            for (int i = 0; i < layout.Length; i++)
                slots.Add(MakeSlot("Slot " + i, layout[i].front, layout[i].seat));

            return Spawn<SeatingManager>("Seating", ("slots", slots));
        }

        private static SeatSlot MakeSlot(string name, bool front, bool withSeat)
        {
            SeatObject seat = null;
            if (withSeat)
            {
                seat = Spawn<SeatObject>(name + " seat");
                seat.sitPoint = new GameObject(name + " sit point").transform;
                seat.sitPoint.position = new Vector3(1f, 0.5f, 2f);
            }

            return Spawn<SeatSlot>(name, ("slotId", name), ("isFrontRow", front), ("placedSeat", seat));
        }

        private static VisitorActor Visitor(string id)
        {
            VisitorData data = ScriptableObject.CreateInstance<VisitorData>();
            data.visitorId = id;
            VisitorActor actor = new GameObject("Visitor " + id).AddComponent<VisitorActor>();
            actor.Initialize(data);
            return actor;
        }

        [Fact]
        public void SeatVisitor_SitsTheActorOnTheSeatAndRecordsTheIdItActsWith()
        {
            var seating = StartHall((true, true), (false, true));
            var visitor = Visitor("miller");
            // Turned cultist: the actor acts with its cultist data, which DayRewardBuilder matches.
            visitor.data = ScriptableObject.CreateInstance<VisitorData>();
            visitor.data.visitorId = "miller_cultist";

            seating.SeatVisitor(visitor, 1);

            SeatObject seat = slots[1].placedSeat;
            Assert.Equal(VisitorActor.ActorState.Seated, visitor.state);
            Assert.Same(seat.sitPoint, visitor.transform.parent);
            Assert.Equal(seat.sitPoint.position, visitor.transform.position);
            Assert.True(seating.assignments[1].occupied);
            Assert.Equal("miller_cultist", seating.assignments[1].occupantId);
            Assert.True(seat.IsOccupied);
            Assert.Equal("miller_cultist", seat.occupantId);
            Assert.Equal("miller_cultist", seating.GetOccupantIdAt(1));
            Assert.Equal("", seating.GetOccupantIdAt(0));
        }

        [Theory]
        [InlineData(new int[0], 0)]
        [InlineData(new[] { 1 }, 1)]
        [InlineData(new[] { 1, 2 }, 2)]
        [InlineData(new[] { 1, 2, 3 }, 2)]
        public void CountOccupiedNeighbors_CountsOnlyListedNeighboursThatAreTaken(int[] occupiedSlots, int expected)
        {
            var seating = StartHall((true, true), (true, true), (false, true), (false, true));
            // Slot 0 lists 1 and 2, and a slot of another hall that the manager does not hold.
            slots[0].neighborSlots = new[] { slots[1], slots[2], MakeSlot("Foreign", true, true) };
            foreach (int index in occupiedSlots)
                seating.SeatVisitor(Visitor("v" + index), index);

            Assert.Equal(expected, seating.CountOccupiedNeighbors(slots[0]));
            Assert.Equal(0, seating.CountOccupiedNeighbors(null));
        }

        [Theory]
        [InlineData("back", true)]
        [InlineData("front", false)]
        [InlineData("foreign", false)]
        [InlineData("none", false)]
        public void IsBackRowSlot_IsTrueOnlyForThisHallsSlotsOutsideTheFrontRow(string which, bool expected)
        {
            var seating = StartHall((true, true), (false, true));
            SeatSlot slot = which == "front" ? slots[0]
                : which == "back" ? slots[1]
                : which == "foreign" ? MakeSlot("Foreign", false, true)
                : null;

            Assert.Equal(expected, seating.IsBackRowSlot(slot));
        }

        [Fact]
        public void ClearAllOccupiedSeats_RemovesTheSeatedAndFreesEverySeat()
        {
            var seating = StartHall((true, true), (false, true));
            var first = Visitor("first");
            var second = Visitor("second");
            seating.SeatVisitor(first, 0);
            seating.SeatVisitor(second, 1);

            seating.ClearAllOccupiedSeats();
            PlayerLoop.Step();

            Assert.True(first == null);
            Assert.True(second == null);
            Assert.All(seating.assignments, a => Assert.False(a.occupied));
            Assert.All(slots, s => Assert.False(s.placedSeat.IsOccupied));
            seating.SeatVisitor(Visitor("next day"), 0);
            Assert.Equal("next day", seating.GetOccupantIdAt(0));
        }
    }
}
