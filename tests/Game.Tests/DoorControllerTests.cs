/*
 * Tests the door controller's rules on a door spawned with only its visual controller, not the
 * full hall. The tests cover when the trap may fire, how letting a visitor in swings the leaf, the
 * refusal of merchants, when the chain toggles, and what dismissing a visitor does. Visitors are
 * bare data assets whose name, id and display name are the same string.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DoorControllerTests : WorldTest
    {
        private static VisitorData Visitor(string id, System.Action<VisitorData> setup = null)
        {
            var visitor = ScriptableObject.CreateInstance<VisitorData>();
            visitor.name = visitor.visitorId = visitor.displayName = id;
            setup?.Invoke(visitor);
            return visitor;
        }

        /// <summary>
        /// A door with its visuals; visitors get a blank body from the fallback actor prefab.
        /// </summary>
        internal static DoorController Door()
        {
            var visuals = Spawn<DoorVisualController>("Door visuals");
            return Spawn<DoorController>("Door", ("doorVisuals", visuals), ("fallbackActorPrefab", SceneFile.Prefab("Visitor body")));
        }

        [Theory]
        [InlineData("no visitor")]
        [InlineData("door ajar")]
        [InlineData("trap locked")]
        public void TrapCannotFire_WithoutAVisitorOutsideTheClosedDoor_OrWhileTheTrapIsLocked(string situation)
        {
            // Upgrade tier 0 is used only for the locked-trap row, and the other rows use tier 1
            // and fail for their own reasons.
            Spawn<TrapManager>("Trap", ("trapUpgradeTier", situation == "trap locked" ? 0 : 1));
            var door = Door();
            if (situation != "no visitor")
                door.ReceiveVisitor(Visitor("V"));
            if (situation == "door ajar")
                door.TogglePeek();

            Assert.False(door.CanActivateTrapForCurrentVisitor());
        }

        [Fact]
        public void LettingIn_SwingsTheLeafOnFromAjar_WhenItAlsoCarriesTheKnock()
        {
            var leaf = new GameObject("Door Leaf").transform;
            var visuals = Spawn<DoorVisualController>("Door visuals", ("doorPivot", leaf));
            var door = Spawn<DoorController>("Door", ("doorVisuals", visuals), ("fallbackActorPrefab", SceneFile.Prefab("Visitor body")));
            door.ReceiveVisitor(Visitor("V"));
            // With the chain off and a peek, the leaf stands ajar at 15 degrees before the visitor
            // is let in.
            door.ToggleChain();
            door.TogglePeek();
            PlayerLoop.Run(1f);
            Assert.Equal(15f, leaf.localEulerAngles.y, 1);

            Assert.True(door.LetInCurrentVisitor());
            PlayerLoop.Step();

            // One frame after letting in, the leaf lies between 15 and 75 degrees, so the swing
            // carries on from the ajar angle.
            Assert.InRange(leaf.localEulerAngles.y, 15f, 75f);
        }

        [Fact]
        public void LetIn_IsRefusedForTraders()
        {
            var door = Door();
            var visitor = Visitor("V", v => v.isMerchant = true);
            door.ReceiveVisitor(visitor);
            // The chain is off, so the refusal comes from the isMerchant flag alone.
            door.ToggleChain();

            Assert.False(door.LetInCurrentVisitor());
            Assert.Equal(DoorController.State.Closed, door.CurrentState);
            Assert.Same(visitor, door.GetCurrentVisitorData());
            Assert.Null(door.CurrentVisitorActor);
        }

        [Fact]
        public void Chain_TogglesOnlyWhileTheDoorIsClosed()
        {
            var door = Door();
            door.ReceiveVisitor(Visitor("V"));

            // The first toggle succeeds while the door is closed. Once peeking leaves it Ajar, the
            // second toggle is refused and the chain stays unlocked from the first.
            Assert.True(door.ToggleChain());
            door.TogglePeek();

            Assert.Equal(DoorController.State.Ajar, door.CurrentState);
            Assert.False(door.ToggleChain());
            Assert.False(door.IsChainLocked);
        }

        [Fact]
        public void SendingAway_ClosesTheDoor_FreesIt_AndEndsTheVisit()
        {
            var door = Door();
            int closed = 0;
            door.OnDoorClosed += () => closed++;
            door.ReceiveVisitor(Visitor("V"));
            door.ToggleChain();
            door.LetInCurrentVisitor();
            var actor = door.CurrentVisitorActor;

            Assert.True(door.DismissCurrentVisitor("was sent away"));
            // One frame lets the actor's destruction take effect before the Unity null check, and
            // the close event must fire exactly once.
            PlayerLoop.Step();

            Assert.Equal(1, closed);
            Assert.True(door.IsFree);
            Assert.Equal(DoorController.State.Closed, door.CurrentState);
            Assert.True(actor == null);
        }
    }
}
