/*
 * End-to-end tests in the hall scene that drive the player with script commands through Play. The
 * commands hold keys for seconds, move the view, wait, click UI text, aim at named world buttons
 * and scroll. "screen" returns a text dump of UI text, camera and cursor that the assertions
 * search. Most tests first meet the spider, since the first visitor arrives after her dialogue,
 * then step to the door with E and use its world buttons. Results are also read from scene objects
 * such as the player's state machine, the door controller and named anchors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The day's start, the spider, visitors at the door, the door's buttons,
    /// dialogue.
    /// </summary>
    public class DoorJobsTests : HallTest
    {
        /// <summary>
        /// Out of the start room, up at the spider and through her dialogue; the first visitor is
        /// then at the door.
        /// </summary>
        internal static void MeetTheSpider() => Play("key w 1", "look 0 600", "wait 3", "ui Later.", "look 0 -600", "wait 2");

        /// <summary>
        /// Aims the view at the named world button and clicks it, the way a player would.
        /// </summary>
        internal static void Press(string worldButton) => Play("aim " + worldButton, "click");

        internal static DoorWorldActionButton WorldButton(string name) =>
            Object.FindObjectsByType<DoorWorldActionButton>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(b => b.name == name);

        /// <summary>
        /// Includes inactive objects, so the panel can still be found after it is hidden.
        /// </summary>
        internal static DoorUI Panel() => Object.FindFirstObjectByType<DoorUI>(FindObjectsInactive.Include);

        /// <summary>
        /// True when any playing audio source has a clip with that name.
        /// </summary>
        private static bool Playing(string clip) =>
            Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);

        /// <summary>
        /// Position checks allow a difference of up to 0.01 units.
        /// </summary>
        private static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;

        [Fact]
        public void DayStarts_WithMusicGoldAndTheHintsOfThePlayersState()
        {
            // While roaming, the gold text shows 100 and no hint text is shown.
            Assert.True(Playing("Day Music"));
            string roaming = Play("screen");
            Assert.Contains("text Gold Text: Gold: 100", roaming);
            Assert.DoesNotContain("Hint", roaming);

            // Looking left and pressing E opens a view that shows only the leave hint and hides
            // the gold.
            string inspecting = Play("look -900 0", "key e", "wait 1", "screen");
            Assert.Contains("text Hint Leave: [E] Step back", inspecting);
            Assert.DoesNotContain("Hint Grille", inspecting);
            Assert.DoesNotContain("Gold Text", inspecting);

            // Pressing E again returns to the roaming screen.
            string back = Play("key e", "wait 1", "screen");
            Assert.DoesNotContain("Hint", back);
            Assert.Contains("text Gold Text: Gold: 100", back);
        }

        [Fact]
        public void LeavingTheStartRoom_BringsWhispers_AndTheSpidersFirstDialogueLetsVisitorsCome()
        {
            // Stepping out of the start room brings the first whisper at once.
            Assert.Contains("text Whisper Text: Master... master, it's me, up here, on the ceiling.", Play("key w 1", "screen"));
            // After 5.5 seconds one of two reminder whispers is shown, and either one passes.
            string reminder = Play("wait 5.5", "screen");
            Assert.True(reminder.Contains("text Whisper Text: Psst... look up, master.") || reminder.Contains("text Whisper Text: Up here... on the ceiling..."), reminder);
            // No visitor is at the door before the spider's dialogue.
            Assert.Null(The<DoorController>().GetCurrentVisitorData());

            string revealed = Play("look 0 600", "wait 3", "screen");
            var spider = The<SpiderAssistantVisual>();
            // Once she is revealed, her body and every leg must be shown.
            Assert.True(spider.body.activeSelf && spider.legsInRevealOrder.All(l => l.activeSelf));
            Assert.Contains("text Line: There you are, master!", revealed);
            Assert.IsType<PlayerDialogueState>(The<PlayerStateMachine>().CurrentState);

            Play("ui Later.", "look 0 -600", "wait 2");
            // Answering "Later." and looking down releases the first arrival and removes the
            // spider.
            Assert.True(Logged("[VisitorManager] Initial arrival block released."));
            Assert.Equal("Old Vera", The<DoorController>().GetCurrentVisitorData().displayName);
            Assert.Null(The<SpiderAssistantVisual>());
        }

        [Fact]
        public void AVisitorArrives_ShowsASilhouette_AndKnocks()
        {
            MeetTheSpider();
            Transform anchor = Find("Silhouette Anchor").transform;
            // The silhouette clone is the anchor's first child and is active.
            Assert.Equal("Old Vera Silhouette(Clone)", anchor.GetChild(0).name);
            Assert.True(anchor.GetChild(0).gameObject.activeInHierarchy);

            Transform knockLayer = Find("Knock Layer").transform;
            bool knocked = false, shook = false;
            // Over 300 frames, the knock sound must play and the knock layer must turn away from
            // its rest rotation, each at least once.
            for (int frame = 0; frame < 300; frame++)
            {
                PlayerLoop.Step();
                knocked |= Playing("Knock");
                shook |= knockLayer.localRotation != Quaternion.identity;
            }
            Assert.True(knocked && shook);
        }

        [Fact]
        public void InteractAtTheDoor_MovesTheCamera_ShowsThePanelAndButtons_AndInteractLeaves()
        {
            MeetTheSpider();
            // E at the door moves the camera to the door point and frees the cursor.
            string atDoor = Play("key e", "wait 1", "screen");
            Assert.IsType<PlayerDoorInteractionState>(The<PlayerStateMachine>().CurrentState);
            Assert.True(Near(Camera.main.transform.position, Find("Door Camera Point").transform.position));
            Assert.Contains("cursor: None visible=True", atDoor);
            Assert.Contains("text Visitor Name: Someone is knocking", atDoor);
            Assert.Contains("text Hint Leave: [E] Step back", atDoor);
            Assert.Contains("text Hint Grille: [Scroll] Look through the grille", atDoor);
            // Before any peek or chain change, Open and Dagger are disabled and the other five
            // controls are enabled.
            foreach (string enabled in new[] { "Peek Button", "Candle Button", "Chain Button", "Reject Button", "Door Handle" })
                Assert.True(WorldButton(enabled).IsInteractable(), enabled);
            foreach (string disabled in new[] { "Open Button", "Dagger Button" })
                Assert.False(WorldButton(disabled).IsInteractable(), disabled);

            // E again returns to walking, with the panel hidden, the camera back at its roaming
            // point and the cursor locked.
            string left = Play("key e", "wait 1", "screen");
            Assert.IsType<PlayerMoveState>(The<PlayerStateMachine>().CurrentState);
            Assert.False(Panel().gameObject.activeSelf);
            Assert.Contains("camera: pos (0.00, 1.60, 4.50)", left);
            Assert.Contains("cursor: Locked visible=False", left);
        }

        [Fact]
        public void Scrolling_SwitchesToTheGrilleAndBack_WithTheFirstEncounterOnce_ThenTheGrilleAgain()
        {
            MeetTheSpider();
            Transform grille = Find("Grille Camera Point").transform;
            // The first scroll moves the camera to the grille, shows the visitor at the grille
            // anchor and starts the first-encounter dialogue.
            string talk = Play("key e", "wait 1", "scroll 120", "wait 1.2", "screen");
            Assert.Contains("text Line: Open up, dear, the night bites.", talk);
            Assert.True(Near(Camera.main.transform.position, grille.position));
            Assert.Equal("Old Vera(Clone)", Find("Grille Anchor").transform.GetChild(0).name);

            // Replying keeps both the door interaction and the grille view.
            string after = Play("ui Not tonight.", "wait 1", "screen");
            Assert.IsType<PlayerDoorInteractionState>(The<PlayerStateMachine>().CurrentState);
            Assert.True(Near(Camera.main.transform.position, grille.position));
            Assert.Contains("text Visitor Name: Someone is knocking", after);

            // One scroll moves back to the door camera point, and another returns to the grille,
            // this time without dialogue.
            Play("scroll 120", "wait 1.5");
            Assert.True(Near(Camera.main.transform.position, Find("Door Camera Point").transform.position));

            string again = Play("scroll 120", "wait 1.5", "screen");
            Assert.True(Near(Camera.main.transform.position, grille.position));
            Assert.DoesNotContain("text Line:", again);
            Assert.IsType<PlayerDoorInteractionState>(The<PlayerStateMachine>().CurrentState);
        }

        [Fact]
        public void Peek_ShowsTheVisitor_AndTheDaggerShowsTheirBlood()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            // The peek sets the door Ajar and shows the visitor at the peek anchor, and the next
            // step answers the first-encounter dialogue.
            Press("Peek Button");
            Assert.Equal(DoorController.State.Ajar, The<DoorController>().CurrentState);
            Assert.Equal("Old Vera(Clone)", Find("Peek Anchor").transform.GetChild(0).name);

            string peeked = Play("ui Not tonight.", "wait 0.5", "screen");
            Assert.Contains("text Visitor Name: Old Vera", peeked);
            // The door view looks around again after the first-encounter dialogue.
            Play("look 200 0");
            Assert.True(Camera.main.transform.forward.x > 0.05f);
            // The dagger, disabled before the peek, is usable after it.
            Assert.True(WorldButton("Dagger Button").IsInteractable());

            Press("Dagger Button");
            // The dagger shows red blood in the status text and in the scene, with no white blood
            // object.
            Assert.Contains("text Door Status: Blood: Red", Play("screen"));
            Assert.NotNull(Find("Red Blood"));
            Assert.Null(Find("White Blood"));
            Assert.NotNull(Find("Knife Drawn"));
        }

        [Fact]
        public void Candle_IsLitAndPutOut()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            Press("Candle Button");
            // Each press toggles the Candle Light object.
            Assert.NotNull(Find("Candle Light"));
            Press("Candle Button");
            Assert.Null(Find("Candle Light"));
        }

        [Fact]
        public void WithTheChainOff_OpenLetsTheVisitorIn_ToWaitForASeat()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            // Taking the chain off shows its status and its object and enables Open.
            Press("Chain Button");
            Assert.Contains("text Door Status: The chain is off.", Play("screen"));
            Assert.NotNull(Find("Chain Off"));
            Assert.True(WorldButton("Open Button").IsInteractable());

            Press("Open Button");
            string opened = Play("ui Not tonight.", "wait 0.5", "screen");
            var door = The<DoorController>();
            // The open door holds the visitor's actor under the accepted anchor and asks for a
            // seat.
            Assert.Equal(DoorController.State.FullyOpen, door.CurrentState);
            Assert.Equal("Old Vera", door.CurrentVisitorActor.data.displayName);
            Assert.Same(Find("Accepted Anchor").transform, door.CurrentVisitorActor.transform.parent);
            Assert.Contains("text Door Status: Choose a seat for Old Vera.", opened);
            Assert.NotNull(Find("Seat Panel"));
        }

        [Fact]
        public void TheDoorHandle_OpensOnlyWithTheChainOff()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            // With the chain on, the handle leaves the door closed and shows a status hint.
            Press("Door Handle");
            Assert.Contains("text Door Status: Take the chain off first.", Play("screen"));
            Assert.Equal(DoorController.State.Closed, The<DoorController>().CurrentState);

            Press("Chain Button");
            Press("Door Handle");
            Assert.Equal(DoorController.State.FullyOpen, The<DoorController>().CurrentState);
        }

        [Fact]
        public void Reject_SendsTheVisitorAway_TheClosingDoorEndsTheInteraction_AndTheNextOneComes()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            // Rejecting ends the door interaction at once and removes the silhouette.
            Press("Reject Button");
            Assert.True(Logged("[DoorController] Old Vera was sent away."));
            Assert.IsType<PlayerMoveState>(The<PlayerStateMachine>().CurrentState);
            Assert.False(Panel().gameObject.activeSelf);
            Assert.Null(The<DoorController>().GetCurrentVisitorData());
            Assert.Null(Find("Old Vera Silhouette(Clone)"));

            // Two seconds later The Pale Guest is at the door and the status text is empty.
            Play("wait 2");
            Assert.Equal("The Pale Guest", The<DoorController>().GetCurrentVisitorData().displayName);
            Assert.Equal("", Panel().statusText.text);
        }

        [Fact]
        public void DialogueReplies_LeadToTheirNextNode_UntilOneEndsIt()
        {
            // Collects the node ids shown before each reply, in order.
            var shown = new System.Collections.Generic.List<string>();
            Play("key w 1", "look 0 600", "wait 3");
            var player = The<PlayerStateMachine>();
            var replyList = The<DialogueUIController>().choicesScrollRect;
            // Each reply must be offered on its node while the player stays in the dialogue state.
            foreach (string reply in new[] { "Who are you?", "Any advice?", "I will." })
            {
                shown.Add(DialogueRunner.Instance.CurrentNode.nodeId);
                Assert.Contains("button Reply Button(Clone) \"" + reply + "\"", Play("screen"));
                Assert.IsType<PlayerDialogueState>(player.CurrentState);
                // Each node's replies start at the top of the reply list.
                Assert.Equal(1f, replyList.verticalNormalizedPosition);
                // Scrolled to the bottom, so the next node's check proves the list was reset to
                // the top.
                replyList.verticalNormalizedPosition = 0f;
                Play("ui " + reply);
            }

            // The last reply ends the dialogue, and shortly after, no reply buttons remain and the
            // player walks with a locked cursor.
            string ended = Play("wait 0.1", "screen");
            Assert.Equal(new[] { "spider_intro", "spider_who", "spider_tips" }, shown);
            Assert.False(DialogueRunner.Instance.IsRunning);
            Assert.DoesNotContain("Reply Button", ended);
            Assert.IsType<PlayerMoveState>(player.CurrentState);
            Assert.Contains("cursor: Locked visible=False", ended);
        }

        [Fact]
        public void TheDoorEye_FollowsTheCameraAlongTheDoor()
        {
            Transform eye = Find("Door Eye").transform;
            // Records the eye's rest x before the player moves.
            float rest = eye.localPosition.x;
            // Moving left must shift the eye's local x more than 0.005 below rest, and moving
            // right must shift it above rest.
            Play("key w 0.6", "key a 0.5", "wait 1");
            Assert.True(eye.localPosition.x < rest - 0.005f);
            Play("key d 1", "wait 1");
            Assert.True(eye.localPosition.x > rest + 0.005f);
        }
    }
}
