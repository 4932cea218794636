/*
 * Checks when a door panel may seat the visitor in a slot. Each case spawns a slot holding a seat,
 * a SeatingManager that lists the slot or not, and a door whose visitor has been let in. It then
 * compares CanUseSeatSlot with TrySeatCurrentVisitorIntoSlot and, for a refusal, confirms nothing
 * moved.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DoorUITests : WorldTest
    {
        private static SeatSlot Slot(string id)
        {
            var slot = Spawn<SeatSlot>("Slot " + id, ("slotId", id));
            slot.placedSeat = Spawn<SeatObject>("Seat " + id);
            return slot;
        }

        /// <summary>
        /// A door panel on a door where visitor V stands outside, the chain already off.
        /// </summary>
        private static (DoorUI ui, DoorController door) PanelWithVisitor()
        {
            var door = DoorControllerTests.Door();
            var visitor = ScriptableObject.CreateInstance<VisitorData>();
            visitor.name = visitor.visitorId = visitor.displayName = "V";
            door.ReceiveVisitor(visitor);
            door.ToggleChain();
            var ui = Spawn<DoorUI>("Door panel");
            ui.Initialize(door);
            return (ui, door);
        }

        [Theory]
        [InlineData("free seat", true)]
        [InlineData("occupied", false)]
        [InlineData("not in the hall", false)]
        public void SeatSlot_IsUsableOnlyForAFreeSeatOfTheHall_WhileSomeoneWaits_AndARefusedOneChangesNothing(string situation, bool expected)
        {
            var slot = Slot("S");
            // "not in the hall" gives the SeatingManager an empty list, so the slot and its seat
            // exist but the hall does not hold them.
            var seating = Spawn<SeatingManager>("Seating", ("slots", situation == "not in the hall" ? new List<SeatSlot>() : new List<SeatSlot> { slot }));
            var (ui, door) = PanelWithVisitor();
            Assert.True(door.LetInCurrentVisitor());
            if (situation == "occupied")
                slot.placedSeat.Occupy("someone");
            // Actor and parent are taken before the attempt so a refused one can be compared
            // against them.
            var actor = door.CurrentVisitorActor;
            var parent = actor.transform.parent;

            Assert.Equal(expected, ui.CanUseSeatSlot(slot));
            Assert.Equal(expected, ui.TrySeatCurrentVisitorIntoSlot(slot));

            if (expected)
                return;
            Assert.Same(actor, door.CurrentVisitorActor);
            Assert.Equal(VisitorActor.ActorState.Accepted, actor.state);
            Assert.Same(parent, actor.transform.parent);
            // The occupied seat keeps "someone", the unlisted seat stays empty, and no assignment
            // turns occupied.
            Assert.Equal(situation == "occupied" ? "someone" : null, slot.placedSeat.occupantId);
            Assert.All(seating.assignments, a => Assert.False(a.occupied));
        }
    }
}
