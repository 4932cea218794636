/*
 * Tests SeatingManager seating an actor on a slot's seat and counting occupied neighbours.
 * StartHall appends slots in order to a list the manager also receives, so a slot's position in
 * that list is the index passed to SeatVisitor and GetOccupantIdAt. Visitor builds an initialized
 * actor with the given id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SeatingManagerTests : WorldTest
    {
        /// <summary>
        /// One list per test instance, shared with the manager through its "slots" field, so index
        /// i means the same slot in both.
        /// </summary>
        private readonly List<SeatSlot> slots = new List<SeatSlot>();

        /// <summary>
        /// One slot per entry, in order; front marks a front-row slot, seat a placed seat.
        /// </summary>
        private SeatingManager StartHall(params (bool front, bool seat)[] layout)
        {
            for (int i = 0; i < layout.Length; i++)
                slots.Add(MakeSlot("Slot " + i, layout[i].front, layout[i].seat));

            return Spawn<SeatingManager>("Seating", ("slots", slots));
        }

        /// <summary>
        /// front sets isFrontRow; without a seat, placedSeat is null.
        /// </summary>
        private static SeatSlot MakeSlot(string name, bool front, bool withSeat)
        {
            SeatObject seat = null;
            if (withSeat)
            {
                seat = Spawn<SeatObject>(name + " seat");
                seat.sitPoint = new GameObject(name + " sit point").transform;
                // Every sit point is at (1, 0.5, 2), so matching that position shows the actor was
                // moved onto the seat.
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

            // Index 1 is the second slot, which is back-row.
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
            // An empty slot reports "" rather than null.
            Assert.Equal("", seating.GetOccupantIdAt(0));
        }

        [Fact]
        public void CountOccupiedNeighbors_CountsOnlyListedNeighboursOfThisHall()
        {
            var seating = StartHall((true, true), (true, true), (false, true), (false, true));
            // Slot 0 lists 1 and 2, and a slot of another hall that the manager does not hold.
            slots[0].neighborSlots = new[] { slots[1], slots[2], MakeSlot("Foreign", true, true) };
            // Slots 1, 2 and 3 are filled, but slot 3 is not listed and the foreign slot is not
            // held by the manager, so the count is 2.
            foreach (int index in new[] { 1, 2, 3 })
                seating.SeatVisitor(Visitor("v" + index), index);

            Assert.Equal(2, seating.CountOccupiedNeighbors(slots[0]));
            // A null slot gives 0 instead of throwing.
            Assert.Equal(0, seating.CountOccupiedNeighbors(null));
        }
    }
}
