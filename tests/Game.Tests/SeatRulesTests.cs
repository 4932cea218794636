/*
 * Contains two test classes. SeatDialogueRulesTests builds a visitor whose dialogue source may
 * hold first, seated and repeat nodes, then checks which node opens on interaction by interactable
 * kind and first-encounter state. SeatRulesTests works outside the hall, on a hand-built seated
 * actor, covering chatter timing and override lines, and then checks which icon a door seat button
 * shows for an occupied seat.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Which line talking to a visitor gives, by the interactable and what the visitor has seen and
    /// holds.
    /// </summary>
    public class SeatDialogueRulesTests : HallTest
    {
        /// <summary>
        /// Each node's body is its id and it has a single closing choice, so the id alone tells
        /// which node opened.
        /// </summary>
        private static DialogueNodeSO Node(string id)
        {
            var node = ScriptableObject.CreateInstance<DialogueNodeSO>();
            node.nodeId = id;
            node.bodyText = id;
            node.choices = new List<DialogueChoiceData> { new DialogueChoiceData { label = "Bye", closesDialogue = true } };
            return node;
        }

        /// <summary>
        /// Row fields are: kind, first encounter already seen, has a seated node, has a repeat
        /// node, expected node id. In these rows an unseen visitor gets "first". Once seen, the
        /// seat kind gives "repeat" or nothing, and the face kind gives "seated".
        /// </summary>
        [Theory]
        [InlineData("seat", false, true, true, "first")]
        [InlineData("seat", true, false, true, "repeat")]
        [InlineData("seat", true, false, false, null)]
        [InlineData("face", false, true, true, "first")]
        [InlineData("face", true, true, false, "seated")]
        public void Talking_GivesTheFirstEncounterOnce_ThenTheInteractablesOrderOfSeatedAndRepeatLines(string kind, bool seen, bool hasSeated, bool hasRepeat, string expected)
        {
            var data = ScriptableObject.CreateInstance<VisitorData>();
            data.name = data.visitorId = data.displayName = "guest";
            var body = new GameObject("Guest");
            // The body stays inactive so the source and the interactable are wired before their
            // components wake.
            body.SetActive(false);
            var actor = body.AddComponent<VisitorActor>();
            var dialogue = new GameObject("Dialogue");
            dialogue.transform.SetParent(body.transform, false);
            var source = dialogue.AddComponent<DialogueParticipantSource>();
            source.firstEncounterNode = Node("first");
            source.seatedNode = hasSeated ? Node("seated") : null;
            source.repeatEncounterNode = hasRepeat ? Node("repeat") : null;
            if (kind == "seat")
                body.AddComponent<SeatDialogueInteractable>().participant = source;
            else
                body.AddComponent<DialogueInteractable>().participant = source;
            body.SetActive(true);
            actor.Initialize(data);
            actor.state = VisitorActor.ActorState.Seated;
            // Consuming the first encounter beforehand stands for a visitor already met.
            if (seen)
                VisitorProgressManager.Instance.TryConsumeFirstEncounter(data, false);

            body.GetComponent<IInteractable>().Interact(The<PlayerStateMachine>());
            Play("wait 0.1");

            Assert.Equal(expected, DialogueRunner.Instance.CurrentNode?.nodeId);
            Assert.Equal(expected != null, The<PlayerStateMachine>().CurrentState is PlayerDialogueState);
            // Every row, the null one included, ends with the first encounter recorded as seen.
            Assert.True(VisitorProgressManager.Instance.HasSeenFirstEncounter(data, false));
        }
    }

    /// <summary>
    /// Ambient chatter and the door's seat buttons, outside the hall.
    /// </summary>
    public class SeatRulesTests : WorldTest
    {
        private static WorldChatterBubble BubblePrefab()
        {
            // Adds a child Text with a TextMeshProUGUI component to the prefab, before the bubble
            // component, for the bubble's label.
            GameObject prefab = SceneFile.Prefab("Bubble");
            new GameObject("Text").transform.SetParent(prefab.transform, false);
            prefab.transform.GetChild(0).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            return prefab.AddComponent<WorldChatterBubble>();
        }

        /// <summary>
        /// A seated visitor who chatters every second from the start.
        /// </summary>
        private static VisitorActor Chatterer(params string[] overrideLines)
        {
            var data = ScriptableObject.CreateInstance<VisitorData>();
            data.visitorId = "chatterer";
            data.ambientChatterLines = new List<string> { "own line" };
            // A zero initial delay and a fixed interval of 1 to 1 give one line per second; each
            // bubble lives 0.5.
            data.ambientChatterInitialDelay = 0f;
            data.ambientChatterIntervalRange = new Vector2(1f, 1f);
            data.ambientChatterTextLifetime = 0.5f;
            var go = new GameObject("Chatterer");
            // Kept inactive until data, chatter fields and the Seated state are set, so startup
            // sees a seated, initialized actor.
            go.SetActive(false);
            var actor = go.AddComponent<VisitorActor>();
            var chatter = go.AddComponent<VisitorAmbientChatter>();
            chatter.bubblePrefab = BubblePrefab();
            chatter.overrideLines = new List<string>(overrideLines);
            actor.Initialize(data);
            actor.state = VisitorActor.ActorState.Seated;
            go.SetActive(true);
            return actor;
        }

        private static WorldChatterBubble Bubble() => Object.FindFirstObjectByType<WorldChatterBubble>();

        [Fact]
        public void ALineDueAfterTheVisitorStoodUp_IsSkipped_AndChatterGoesOnOnceSeatedAgain()
        {
            var actor = Chatterer();
            // With lines due every second, the three standing seconds pass several due times; none
            // of them may leave a bubble.
            PlayerLoop.Run(0.5f);
            actor.state = VisitorActor.ActorState.Accepted;
            PlayerLoop.Run(3f);
            Assert.Null(Bubble());

            actor.state = VisitorActor.ActorState.Seated;
            // 1.1 is just over one interval, so the next due line after sitting again must appear.
            PlayerLoop.Run(1.1f);
            Assert.Equal("own line", Bubble().label.text);
        }

        [Fact]
        public void OverrideLines_AreSaidInsteadOfTheVisitorsOwn()
        {
            Chatterer("override line");
            PlayerLoop.Run(1.1f);
            Assert.Equal("override line", Bubble().label.text);
        }

        [Theory]
        [InlineData("occupant in the schedule", "Guest Icon")]
        [InlineData("occupant unknown", "Occupied Icon")]
        [InlineData("occupant unknown, no fallback", "Chair Icon")]
        public void AnOccupiedSeatButtonsIcon_IsTheOccupantsFromTheRandomPool_ElseTheOccupiedFallback_ElseTheSeats(string situation, string icon)
        {
            // Builds a small sprite with a given name so icons can be compared by name.
            Sprite Icon(string name) { var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero); s.name = name; return s; }
            var guest = ScriptableObject.CreateInstance<VisitorData>();
            guest.visitorId = "guest";
            guest.uiSilhouetteIcon = Icon("Guest Icon");
            var visitors = Spawn<VisitorManager>("Visitors");
            // The guest is only in the day's random pool, so the first row shows that this pool is
            // searched for the occupant.
            visitors.daySchedule.Add(new VisitorDay { fixedVisitors = new List<VisitorData>(), randomPool = new List<VisitorData> { guest } });

            var slot = Spawn<SeatSlot>("Slot", ("slotId", "S"));
            slot.placedSeat = Spawn<SeatObject>("Seat");
            slot.placedSeat.data = ScriptableObject.CreateInstance<SeatData>();
            slot.placedSeat.data.icon = Icon("Chair Icon");
            // "stranger" matches no scheduled visitor, which sends the button to its fallback.
            slot.placedSeat.Occupy(situation == "occupant in the schedule" ? "guest" : "stranger");
            var button = new GameObject("Button").AddComponent<DoorSeatButtonUI>();
            button.iconImage = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
            button.targetSlot = slot;
            button.emptySlotIcon = Icon("Empty Icon");
            // In the last row the fallback is null, so the seat's own icon is shown.
            button.occupiedFallbackIcon = situation.EndsWith("no fallback") ? null : Icon("Occupied Icon");

            button.RefreshVisual();

            Assert.Equal(icon, button.iconImage.sprite.name);
            Assert.True(button.iconImage.enabled);
        }
    }
}
