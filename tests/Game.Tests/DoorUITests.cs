using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DoorUITests : WorldTest
    {
        /// <summary>A door panel on a door where visitor V stands outside, the chain already off.</summary>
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

        [Fact]
        public void AFreeSeatOutsideTheHall_CannotBeUsed()
        {
            var slot = Spawn<SeatSlot>("Slot S", ("slotId", "S"));
            slot.placedSeat = Spawn<SeatObject>("Seat S");
            Spawn<SeatingManager>("Seating", ("slots", new List<SeatSlot>()));
            var (ui, door) = PanelWithVisitor();
            Assert.True(door.LetInCurrentVisitor());

            Assert.False(ui.CanUseSeatSlot(slot));
        }

        [Fact]
        public void Trap_TakesTheVisitorOutsideTheClosedDoor_ForGood()
        {
            var trap = Spawn<TrapManager>("Trap", ("trapUpgradeTier", 1));
            var (ui, door) = PanelWithVisitor();
            var visitor = door.GetCurrentVisitorData();

            ui.World_OnTrap();

            Assert.True(door.IsFree);
            Assert.True(trap.IsVisitorPermanentlyRemoved(visitor));
        }
    }
}
