/*
 * Tests which dialogue node the spider assistant opens with as days end. StartOnTheFirstDay builds
 * only the player, the dialogue runner, the spider and the day cycle on day index 1. Talk reveals
 * the spider and reads the node the runner starts. EndDay drives one post-combat sequence to the
 * next day. Each step runs the player loop long enough for the reveal, the dialogue or the day
 * change to finish.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The spider's lines around the end of a day: just the spider, the player, the dialogue runner
    /// and the day cycle.
    /// </summary>
    public class SpiderFirstDayTests : WorldTest
    {
        private SpiderAssistantManager spider;
        private DayCycleManager day;

        private static DialogueNodeSO Node(string id)
        {
            var node = ScriptableObject.CreateInstance<DialogueNodeSO>();
            // The asset name and node id get the same id, so the tests can compare nodes by id.
            node.name = node.nodeId = id;
            return node;
        }

        private void StartOnTheFirstDay()
        {
            var player = new GameObject("Player");
            player.AddComponent<PlayerMotor>();
            player.AddComponent<PlayerStateMachine>();
            Spawn<DialogueRunner>("Dialogue Runner");

            var prefab = SceneFile.Prefab("Spider").AddComponent<SpiderAssistantVisual>();
            var anchor = new GameObject("Ceiling Anchor").transform;
            anchor.position = new Vector3(0f, 3f, 2f);
            spider = Spawn<SpiderAssistantManager>("Spider Assistant",
                ("spiderPrefab", prefab), ("startRoomAnchor", anchor),
                ("introNode", Node("intro")), ("afterFirstDayNode", Node("after first day")), ("defaultNode", Node("default")));
            day = Spawn<DayCycleManager>("Day Cycle", ("currentDayIndex", 1));
            PlayerLoop.Run(0.1f);
        }

        /// <summary>
        /// Reveals the spider, returns the line it starts, and ends the dialogue.
        /// </summary>
        private string Talk()
        {
            spider.RequestReveal(SpiderAssistantRoom.StartRoomCeiling);
            PlayerLoop.Run(2f);
            // CurrentNode is read before the dialogue is ended; if no dialogue started, Talk
            // returns null through the ?. below.
            DialogueNodeSO node = DialogueRunner.Instance.CurrentNode;
            DialogueRunner.Instance.EndDialogue();
            PlayerLoop.Run(2f);
            return node?.nodeId;
        }

        private void EndDay()
        {
            int index = day.CurrentDayIndex;
            day.BeginPostCombatSequence(true, null);
            PlayerLoop.Run(3f);
            // EndDay fails the test unless the sequence advanced the day by exactly one and
            // returned to free roam.
            Assert.Equal(index + 1, day.CurrentDayIndex);
            Assert.Equal(GameFlowState.FreeRoam, day.currentState);
        }

        [Fact]
        public void EndOfTheFirstDay_MakesTheNextLineTheAfterFirstDayOne_Once()
        {
            StartOnTheFirstDay();
            Assert.Equal("intro", Talk());
            Assert.Equal("default", Talk());

            EndDay();
            Assert.Equal("after first day", Talk());
            Assert.Equal("default", Talk());

            EndDay();
            // After a later day ends, the after-first-day line does not come back.
            Assert.Equal("default", Talk());
        }

        [Fact]
        public void ARevealWhileTheSpiderIsStillHiding_KeepsItShownForTheNextLine()
        {
            StartOnTheFirstDay();
            spider.RequestReveal(SpiderAssistantRoom.StartRoomCeiling);
            PlayerLoop.Run(2f);
            DialogueRunner.Instance.EndDialogue();
            // Only 0.05 s passes after ending the dialogue, so the second reveal arrives while the
            // spider is still hiding.
            PlayerLoop.Run(0.05f);

            spider.RequestReveal(SpiderAssistantRoom.StartRoomCeiling);
            PlayerLoop.Run(2f);

            // The visual must still exist and the runner must be on the default node, since the
            // intro was used by the first reveal.
            Assert.NotNull(Object.FindFirstObjectByType<SpiderAssistantVisual>());
            Assert.Equal("default", DialogueRunner.Instance.CurrentNode?.nodeId);
        }
    }
}
