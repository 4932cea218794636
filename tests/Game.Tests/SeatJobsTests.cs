/*
 * Hall tests for visitors after they are let in. Door seat buttons show each slot's state and seat
 * the visitor. Talking to a seated visitor opens the right dialogue, either keeping the camera
 * still or moving it to a talk point. Seated visitors chatter in rising bubbles. The internal
 * static helpers drive the door through scripted keys and DoorJobsTests.Press so other test
 * classes can reuse them, and each test first runs DoorJobsTests.MeetTheSpider.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Seats: the door's seat buttons, talking to seated visitors, their chatter.
    /// </summary>
    public class SeatJobsTests : HallTest
    {
        /// <summary>
        /// At the door: chain off, open, and the first-encounter dialogue answered to its end.
        /// </summary>
        internal static void LetInTheVisitor()
        {
            Play("key e", "wait 1");
            DoorJobsTests.Press("Chain Button");
            DoorJobsTests.Press("Open Button");
            // Always picks the last choice until the runner stops, so the loop ends only if
            // choosing the last option repeatedly closes the dialogue.
            while (DialogueRunner.Instance.IsRunning)
                Play("ui " + DialogueRunner.Instance.CurrentNode.choices.Last().label);
            Play("wait 0.5");
        }

        /// <summary>
        /// At the door: the visitor is sent away; the next one knocks.
        /// </summary>
        internal static void SendAwayTheVisitor()
        {
            Play("key e", "wait 1");
            DoorJobsTests.Press("Reject Button");
            // The two-second wait gives the next visitor time to come to the door.
            Play("wait 2");
        }

        /// <summary>
        /// Includes inactive buttons and expects exactly one per slotId; Single throws if none or
        /// several match.
        /// </summary>
        internal static DoorSeatButtonUI SeatButton(string slotId) =>
            Object.FindObjectsByType<DoorSeatButtonUI>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(b => b.targetSlot.slotId == slotId);

        /// <summary>
        /// Only actors in the Seated state match, so a visitor still at the door is never returned.
        /// </summary>
        private static VisitorActor Seated(string visitorId) =>
            Object.FindObjectsByType<VisitorActor>(FindObjectsSortMode.None).Single(a => a.state == VisitorActor.ActorState.Seated && a.BaseData.visitorId == visitorId);

        [Fact]
        public void SeatButtons_ShowEachSlot_AFreeOneSeatsTheVisitor_AndAnOccupiedOneRefuses()
        {
            DoorJobsTests.MeetTheSpider();
            LetInTheVisitor();
            string choosing = Play("screen");
            // Seat titles read as slot id and seat name. B2 has no seat, so it shows NO SEAT and
            // its button cannot be pressed.
            foreach (string free in new[] { "F1: Oak Chair", "F2: Velvet Armchair", "B1: Long Bench" })
                Assert.Contains("text Seat Title " + free, choosing);
            foreach (string slot in new[] { "F1", "F2", "B1" })
                Assert.Contains("text Seat State " + slot + ": FREE", choosing);
            Assert.Contains("text Seat State B2: NO SEAT", choosing);
            Assert.Contains("button Seat Button B2 \"B2\" (not interactable)", choosing);
            Assert.Equal("Oak Chair Icon", SeatButton("F1").iconImage.sprite.name);
            Assert.Equal("Empty Slot Icon", SeatButton("B2").iconImage.sprite.name);

            // Pressing the Oak Chair button seats the visitor in F1, which the seating manager
            // holds at index 0.
            Play("ui Oak Chair", "wait 0.5");
            VisitorActor vera = Seated("vera");
            Assert.Same(Find("Seat Slot F1").GetComponent<SeatSlot>().placedSeat.sitPoint, vera.transform.parent);
            Assert.Equal("vera", SeatingManager.Instance.GetOccupantIdAt(0));
            // After seating, the door is free, F1 shows the occupant's icon, and F2 turns
            // UNAVAILABLE because no visitor is waiting to be seated.
            Assert.True(The<DoorController>().IsFree);
            Assert.Equal("OCCUPIED", SeatButton("F1").stateText.text);
            Assert.Equal("Old Vera Icon", SeatButton("F1").iconImage.sprite.name);
            Assert.Equal("UNAVAILABLE", SeatButton("F2").stateText.text);

            Play("wait 2");
            LetInTheVisitor();
            string next = Play("screen");
            Assert.Contains("text Seat State F1: OCCUPIED", next);
            Assert.Contains("button Seat Button F1 \"Oak Chair\" (not interactable)", next);
            Assert.Contains("text Seat State F2: FREE", next);
            // Both the UI press and a direct TrySeatCurrentVisitorIntoSlot call on the occupied F1
            // are refused. The waiting visitor stays at the door and F1 keeps "vera".
            Assert.Equal("button not interactable: Oak Chair", Play("ui Oak Chair"));
            Assert.False(The<DoorUI>().TrySeatCurrentVisitorIntoSlot(Find("Seat Slot F1").GetComponent<SeatSlot>()));
            Assert.Equal("The Pale Guest", The<DoorController>().CurrentVisitorActor.data.displayName);
            Assert.Equal("vera", SeatingManager.Instance.GetOccupantIdAt(0));
        }

        [Fact]
        public void TalkingToASeatedVisitor_GivesTheirSeatedLine_WithoutMovingTheCamera_EachTime()
        {
            DoorJobsTests.MeetTheSpider();
            LetInTheVisitor();
            Play("ui Oak Chair", "wait 0.5");

            // Turning by -900 puts the seated visitor at the screen centre, so E interacts with
            // them.
            string looking = Play("look -900 0", "wait 0.1", "screen");
            Assert.Contains("centre: Old Vera(Clone)", looking);
            Assert.Contains("text Interact Prompt: [E] Interact", looking);

            // Two rounds show the seated line is given every time, with the camera kept at its
            // starting pose.
            for (int talk = 0; talk < 2; talk++)
            {
                string talking = Play("key e", "wait 0.5", "screen");
                Assert.Contains("text Line: A fine chair. Thank you.", talking);
                Assert.Contains("camera: pos (0.00, 1.60, 4.50)", talking);
                Assert.IsType<PlayerDialogueState>(The<PlayerStateMachine>().CurrentState);
                Play("ui Rest.", "wait 0.5");
                Assert.IsType<PlayerMoveState>(The<PlayerStateMachine>().CurrentState);
            }
        }

        [Fact]
        public void AFaceToFaceVisitor_IsTalkedToFromTheirTalkPoint_WithTheirRepeatLine()
        {
            // Two visitors are sent away before one is let in. Which visitor arrives third is not
            // fixed, so the expected node is chosen from that visitor's id.
            DoorJobsTests.MeetTheSpider();
            SendAwayTheVisitor();
            SendAwayTheVisitor();
            LetInTheVisitor();
            VisitorData third = The<DoorController>().CurrentVisitorActor.BaseData;
            Play("ui Oak Chair", "wait 0.5");
            Transform talkPoint = Seated(third.visitorId).transform.Find("Talk Camera Point");

            string talking = Play("look -900 0", "key e", "wait 1", "screen");
            Assert.Equal(third.visitorId == "horned_man" ? "horned_repeat" : "moth_repeat", DialogueRunner.Instance.CurrentNode.nodeId);
            // The camera must come within 0.01 of the visitor's Talk Camera Point; the screen dump
            // is the failure message.
            Assert.True(Vector3.Distance(Camera.main.transform.position, talkPoint.position) < 0.01f, talking);

            Play("ui " + DialogueRunner.Instance.CurrentNode.choices[0].label, "wait 1");
            Assert.IsType<PlayerMoveState>(The<PlayerStateMachine>().CurrentState);
            // After the dialogue closes, the camera returns to the same starting pose as in the
            // previous test.
            Assert.Contains("camera: pos (0.00, 1.60, 4.50)", Play("screen"));
        }

        [Fact]
        public void AVisitorWithAnAutomaticSeatedLine_SaysItOnceWhenSeated()
        {
            DoorJobsTests.MeetTheSpider();
            SendAwayTheVisitor();
            LetInTheVisitor();
            // The automatic seated line does not play at the door, only after seating.
            Assert.False(DialogueRunner.Instance.IsRunning);

            Assert.Contains("text Line: Comfortable enough.", Play("ui Velvet Armchair", "wait 0.2", "screen"));
            // Three more seconds after the answer must not start the line again.
            Play("ui Good.", "wait 3");
            Assert.False(DialogueRunner.Instance.IsRunning);
        }

        [Fact]
        public void SeatedVisitors_ChatterInRisingBubbles_AndStopOnceTheyNoLongerSit()
        {
            DoorJobsTests.MeetTheSpider();
            LetInTheVisitor();
            // Ten seconds while the visitor is not yet seated must produce no bubble.
            Play("wait 10");
            Assert.Null(The<WorldChatterBubble>());

            Play("ui Oak Chair");
            VisitorActor vera = Seated("vera");
            WorldChatterBubble bubble = null;
            // Waits up to 720 steps for the first bubble.
            for (int frame = 0; frame < 60 * 12 && bubble == null; frame++)
            {
                PlayerLoop.Step();
                bubble = The<WorldChatterBubble>();
            }
            Assert.NotNull(bubble);
            Assert.Same(vera.transform.Find("Chatter Anchor"), bubble.transform.parent);
            Assert.Contains("text Chatter Text: " + bubble.label.text, Play("screen"));
            // The bubble's text must come from the visitor's own ambientChatterLines.
            Assert.Contains(bubble.label.text, vera.data.ambientChatterLines);
            float start = bubble.transform.localPosition.y;
            Play("wait 1");
            // The bubble rises within one second and is gone two seconds later.
            Assert.True(bubble.transform.localPosition.y > start);
            Play("wait 2");
            Assert.True(bubble == null);

            // Once the seats are cleared, 720 further steps must never show a bubble.
            SeatingManager.Instance.ClearAllOccupiedSeats();
            Play("wait 0.1");
            for (int frame = 0; frame < 60 * 12; frame++)
            {
                PlayerLoop.Step();
                Assert.Null(The<WorldChatterBubble>());
            }
        }
    }
}
