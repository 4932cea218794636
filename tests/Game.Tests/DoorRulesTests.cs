/*
 * Drives the booted hall through Player command strings and button presses, then reads button
 * states, camera positions, screen text, logs and the player's state to check the door and spider
 * rules. Most cases first call MeetTheSpider, imported statically from DoorJobsTests, then reach
 * the door with an E press and a one-second wait. DayStartTests instead spawns its managers
 * directly and runs one frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.DoorJobsTests;

namespace Game.Tests
{
    /// <summary>
    /// The rules the door, the spider and the day's start rest on, driven from the Player.
    /// </summary>
    public class DoorRulesTests : HallTest
    {
        /// <summary>
        /// The order matters: the button theory filters this array in place, so each expected list
        /// must name its buttons in this order.
        /// </summary>
        private static readonly string[] Buttons = { "Peek Button", "Candle Button", "Chain Button", "Open Button", "Reject Button", "Trap Button", "Dagger Button" };

        [Theory]
        [InlineData("nobody", "Chain Button")]
        [InlineData("chain off", "Peek Button,Candle Button,Chain Button,Open Button,Reject Button,Trap Button")]
        [InlineData("ajar", "Peek Button,Candle Button,Reject Button,Dagger Button")]
        [InlineData("let in", "Candle Button,Reject Button")]
        public void DoorButtons_AreEnabledByTheDoorsState(string situation, string enabled)
        {
            // "nobody" plays key w 1 instead of MeetTheSpider; the other three cases all start
            // from the spider meeting.
            if (situation == "nobody")
                Play("key w 1");
            else
                MeetTheSpider();
            Play("key e", "wait 1");
            // "let in" is "chain off" followed by Open, while "ajar" presses Peek without the
            // Chain press.
            if (situation == "chain off" || situation == "let in")
                Press("Chain Button");
            if (situation == "ajar")
                Press("Peek Button");
            if (situation == "let in")
                Press("Open Button");
            if (situation == "ajar" || situation == "let in")
                Play("ui Not tonight.", "wait 0.5");

            // Where keeps the order of Buttons, so the comparison is ordered: "ajar" expects the
            // first, second, fifth and seventh names.
            Assert.Equal(enabled.Split(','), Buttons.Where(b => WorldButton(b).IsInteractable()));
        }

        [Fact]
        public void AHoveredButtonIsHighlighted_OnlyWhenItCanBeUsed_AndADisabledOneIgnoresClicks()
        {
            MeetTheSpider();
            Play("key e", "wait 1", "aim Peek Button");
            Transform peek = WorldButton("Peek Button").transform;
            Assert.True(peek.Find("Outline").gameObject.activeSelf);
            Assert.Equal(1.08f, peek.localScale.x, 3);

            // Dagger is pressed while it cannot be used: its outline stays off, no "Dagger check"
            // is logged, and Peek's highlight and 1.08 scale are gone as well.
            Press("Dagger Button");
            Assert.False(WorldButton("Dagger Button").transform.Find("Outline").gameObject.activeSelf);
            Assert.False(peek.Find("Outline").gameObject.activeSelf);
            Assert.Equal(1f, peek.localScale.x, 3);
            Assert.False(Logged("Dagger check"));
        }

        [Fact]
        public void TheGrilleView_IsRefusedWhileTheDoorIsAjar()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            Press("Peek Button");
            Play("ui Not tonight.", "wait 0.5", "scroll 120", "wait 1.5");
            Assert.Equal(Find("Door Camera Point").transform.position, Camera.main.transform.position);
        }

        [Fact]
        public void AVisitorsFirstEncounter_IsNotRepeatedOnALaterVisitToTheDoor()
        {
            MeetTheSpider();
            Play("key e", "wait 1");
            Press("Peek Button");
            Play("ui Not tonight.", "wait 0.5");
            Press("Peek Button");
            // A second Peek press, two E presses with a second's wait each, and a third Peek make
            // up the later visit to the door.
            Play("key e", "wait 1", "key e", "wait 1");
            Press("Peek Button");

            Assert.Equal(DoorController.State.Ajar, The<DoorController>().CurrentState);
            Assert.IsType<PlayerDoorInteractionState>(The<PlayerStateMachine>().CurrentState);
            // A spoken line shows as "text Line:" in the screen output, so its absence means the
            // first-encounter talk did not start again.
            Assert.DoesNotContain("text Line:", Play("wait 0.5", "screen"));
        }

        [Fact]
        public void TheDoorHints_FadeAfterTheirTime()
        {
            MeetTheSpider();
            Assert.Contains("Hint Grille", Play("key e", "wait 1", "screen"));
            Assert.DoesNotContain("Hint", Play("wait 3.2", "screen"));
        }

        [Fact]
        public void AnInterruptedGaze_RevealsNothing()
        {
            // Two 0.7 s vertical looks split by a 0.1 s look back: neither may reveal the spider,
            // and the player must stay in move state.
            Play("look 0 600", "wait 0.7", "look 0 -600", "wait 0.1", "look 0 600", "wait 0.7");
            Assert.Null(The<SpiderAssistantVisual>());
            Assert.IsType<PlayerMoveState>(The<PlayerStateMachine>().CurrentState);
        }

        [Fact]
        public void TheFirstExitWhisper_ComesOnce()
        {
            Play("key w 1", "wait 3.5", "key s 1", "key w 1");
            Assert.DoesNotContain("Master... master", Play("screen"));
        }

        [Fact]
        public void AfterTheFirstTalk_TheSpiderStopsWhispering_AndLaterTalksUseHerDefaultLine()
        {
            MeetTheSpider();
            Assert.DoesNotContain("Whisper Text", Play("wait 15", "screen"));

            Play("look 0 600", "wait 3");
            Assert.Equal("spider_default", DialogueRunner.Instance.CurrentNode.nodeId);
            Play("ui No.", "look 0 -600", "wait 2");
            // Single counts over the whole test, MeetTheSpider included, so the arrival block is
            // released exactly once.
            Assert.Single(Logs, l => l.text.Contains("Initial arrival block released"));
        }
    }

    public class DayStartTests : WorldTest
    {
        [Fact]
        public void TheTrapDayBegins_WithTheDaysIndex()
        {
            var contract = ScriptableObject.CreateInstance<TrapContractData>();
            var trap = Spawn<TrapManager>("Trap", ("trapUpgradeTier", 2), ("contracts", new List<TrapContractData> { contract }));
            Spawn<DayCycleManager>("Day", ("currentDayIndex", 3));
            // One frame lets both managers start; with a single contract in the list, that
            // contract is the only one that can be current.
            PlayerLoop.Step();

            Assert.Equal(3, trap.CurrentDayIndex);
            Assert.Same(contract, trap.CurrentContract);
        }
    }
}
