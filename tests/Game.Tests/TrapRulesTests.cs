/*
 * Tests the trap manager's rules directly, without the hall: which tier opens the lever, the
 * contract board, the active conditions and the slots. It also covers how captures mark
 * conditions, when a day resolves a contract and which one comes next, the coin payout, each
 * condition's match and text, the notice board UI and the lever's timing. Helpers build visitor,
 * condition and contract assets in code. Each test spawns a trap, calls BeginDay, then captures or
 * upgrades and reads the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The trap's tiers, captures, contracts and payout, its notice board and its lever.
    /// </summary>
    public class TrapRulesTests : WorldTest
    {
        /// <summary>
        /// Name, visitor id and display name all take the id; setup can then change any trait.
        /// </summary>
        private static VisitorData Visitor(string id, Action<VisitorData> setup = null)
        {
            var visitor = ScriptableObject.CreateInstance<VisitorData>();
            visitor.name = visitor.visitorId = visitor.displayName = id;
            setup?.Invoke(visitor);
            return visitor;
        }

        private static VisitorData Red(string id) => Visitor(id, v => v.bloodType = VisitorBloodType.Red);
        /// <summary>
        /// Horned visitors get black blood, so they match the horn condition but not the red-blood
        /// one.
        /// </summary>
        private static VisitorData Horned(string id) => Visitor(id, v => { v.bloodType = VisitorBloodType.Black; v.hasHorns = true; });

        /// <summary>
        /// Every condition targets red blood; reward and penalty default to 10 and 5 coins.
        /// </summary>
        private static TrapConditionData Condition(TrapConditionType type, int reward = 10, int penalty = 5) =>
            new TrapConditionData { conditionType = type, targetBloodType = VisitorBloodType.Red, rewardCoins = reward, penaltyCoins = penalty };

        /// <summary>
        /// A contract for a red-blooded, a horned and a winged catch (the third condition is never
        /// active).
        /// </summary>
        private static TrapContractData Contract(string name, params TrapConditionData[] conditions)
        {
            var contract = ScriptableObject.CreateInstance<TrapContractData>();
            contract.name = contract.displayName = name;
            contract.conditions = conditions.Length > 0
                ? conditions.ToList()
                : new List<TrapConditionData> { Condition(TrapConditionType.BloodType), Condition(TrapConditionType.HasHorns), Condition(TrapConditionType.HasWings) };
            return contract;
        }

        /// <summary>
        /// Spawns a trap at the given tier with the contracts in the given order; with none given,
        /// the trap has no contract.
        /// </summary>
        private static TrapManager Trap(int tier, params TrapContractData[] contracts) =>
            Spawn<TrapManager>("Trap", ("trapUpgradeTier", tier), ("contracts", contracts.ToList()));

        /// <summary>
        /// Tier 0 opens nothing, and tier 1 opens only the lever and one slot. Tier 3 adds a
        /// contract with two active conditions and one slot, and tier 4 keeps that with two slots.
        /// </summary>
        [Theory]
        [InlineData(0, false, false, 0, 0)]
        [InlineData(1, true, false, 0, 1)]
        [InlineData(3, true, true, 2, 1)]
        [InlineData(4, true, true, 2, 2)]
        public void EachTier_OpensTheLeverTheContractsTheirConditionsAndSlots_AsTheTrapSays(int tier, bool lever, bool contracts, int conditions, int slots)
        {
            var leverRoot = new GameObject("Lever");
            var boardRoot = new GameObject("Board");
            var trap = Spawn<TrapManager>("Trap", ("trapUpgradeTier", tier), ("contracts", new List<TrapContractData> { Contract("A") }),
                ("trapLeverRoot", leverRoot), ("contractBoardRoot", boardRoot));
            trap.BeginDay(1);

            Assert.Equal(lever, leverRoot.activeSelf);
            Assert.Equal(contracts, boardRoot.activeSelf);
            Assert.Equal(contracts, trap.CurrentContract != null);
            Assert.Equal(conditions, trap.GetActiveConditionCount());
            Assert.Equal(slots, trap.GetMaxSlots());
            // Three plain visitors are offered and the number taken must equal the slots, so a
            // capture needs no matching trait and stops once the slots are full.
            int taken = Enumerable.Range(0, 3).Count(i => trap.TryCaptureVisitor(Visitor("v" + i)));
            Assert.Equal(slots, taken);
        }

        /// <summary>
        /// Every visitor is red and winged. At tier 1 there is no contract, so nothing is marked.
        /// At tier 3 a horned visitor marks conditions 0 and 1. At tier 4 an unhorned one marks
        /// only 0.
        /// </summary>
        [Theory]
        [InlineData(1, true, new int[0])]
        [InlineData(3, true, new[] { 0, 1 })]
        [InlineData(4, false, new[] { 0 })]
        public void ACapture_MarksTheActiveConditionsTheVisitorMatches(int tier, bool horned, int[] matched)
        {
            var trap = Trap(tier, Contract("A"));
            trap.BeginDay(1);

            Assert.True(trap.TryCaptureVisitor(Visitor("v", v => { v.bloodType = VisitorBloodType.Red; v.hasHorns = horned; v.hasWings = true; })));

            // IsConditionMatched serves as the filter over indices 0 to 2, so the winged third
            // condition is checked too.
            Assert.Equal(matched, Enumerable.Range(0, 3).Where(trap.IsConditionMatched));
            Assert.Equal(1, trap.GetFilledSlotsCount());
        }

        [Fact]
        public void AnUnfinishedContract_IsCarriedIntoTheNextDayWithItsCatch_AndTheNextComesOnceItIsMet()
        {
            var trap = Trap(4, Contract("A"), Contract("B"));
            trap.BeginDay(1);
            var first = Red("first");
            trap.TryCaptureVisitor(first);
            // A red catch in one of two slots, with the horn condition still open, does not
            // resolve the contract.
            Assert.False(trap.IsTrapContractResolvedAtEndOfDay());

            // The next day keeps contract A, its catch and its matched condition.
            trap.BeginDay(2);
            Assert.Equal("A", trap.CurrentContract.displayName);
            Assert.Equal(1, trap.GetFilledSlotsCount());
            Assert.True(trap.IsConditionMatched(0));

            trap.TryCaptureVisitor(Horned("second"));
            // The horned catch meets the second condition and fills the second slot.
            Assert.True(trap.IsTrapContractResolvedAtEndOfDay());
            trap.BeginDay(3);

            Assert.Equal("B", trap.CurrentContract.displayName);
            Assert.Equal(0, trap.GetFilledSlotsCount());
            Assert.False(trap.IsConditionMatched(0) || trap.IsConditionMatched(1));
            // The first catch stays barred even under the new contract.
            Assert.False(trap.CanAcceptVisitor(first));
        }

        /// <summary>
        /// Tier 1 resolves only once its slot holds a catch, and tier 2 resolves with one plain
        /// catch. At tier 4 a red catch alone leaves the horn condition open, while a red horned
        /// one resolves the day with a slot still free.
        /// </summary>
        [Theory]
        [InlineData(1, new string[0], false)]
        [InlineData(1, new[] { "plain" }, true)]
        [InlineData(2, new[] { "plain" }, true)]
        [InlineData(4, new[] { "red" }, false)]
        [InlineData(4, new[] { "red horned" }, true)]
        public void ADayResolvesTheTrap_WhenItIsFull_OrFromTierTwoWhenEveryActiveConditionIsMet(int tier, string[] catches, bool resolved)
        {
            var trap = Trap(tier, Contract("A"));
            trap.BeginDay(1);
            for (int i = 0; i < catches.Length; i++)
                trap.TryCaptureVisitor(Visitor("v" + i, v => { v.bloodType = catches[i].Contains("red") ? VisitorBloodType.Red : VisitorBloodType.White; v.hasHorns = catches[i].Contains("horned"); }));

            Assert.Equal(resolved, trap.IsTrapContractResolvedAtEndOfDay());
        }

        /// <summary>
        /// With A, B and C and one catch a day, looping restarts at A on day 4; otherwise C repeats
        /// on days 4 and 5.
        /// </summary>
        [Theory]
        [InlineData(true, "A B C A B")]
        [InlineData(false, "A B C C C")]
        public void Contracts_ComeInOrder_LoopingOrRepeatingTheLast(bool loop, string expected)
        {
            var trap = Spawn<TrapManager>("Trap", ("trapUpgradeTier", 2), ("loopContracts", loop),
                ("contracts", new List<TrapContractData> { Contract("A"), Contract("B"), Contract("C") }));
            var names = new List<string>();
            for (int day = 1; day <= 5; day++)
            {
                trap.BeginDay(day);
                names.Add(trap.CurrentContract.displayName);
                // The one plain catch each day resolves the tier-2 contract, so the next day moves
                // on.
                trap.TryCaptureVisitor(Visitor("v" + day));
            }

            Assert.Equal(expected, string.Join(" ", names));
        }

        [Fact]
        public void Upgrades_BringTheFirstContractAtTierTwo_KeepItAndItsMatchesLater_AndStopAtFour()
        {
            var trap = Trap(1, Contract("A"), Contract("B"));
            trap.BeginDay(1);
            trap.TryCaptureVisitor(Visitor("plain"));
            // At tier 1 the catch is taken without any contract.
            Assert.Null(trap.CurrentContract);

            Assert.True(trap.TryUpgradeTrapTier());
            Assert.Equal("A", trap.CurrentContract.displayName);
            // Reaching tier 2 brings contract A with empty slots, so the tier-1 catch is not
            // carried into it.
            Assert.Equal(0, trap.GetFilledSlotsCount());
            trap.TryCaptureVisitor(Red("red"));

            Assert.True(trap.TryUpgradeTrapTier());
            // The tier-3 upgrade keeps contract A and its red match while opening the horn
            // condition.
            Assert.Equal("A", trap.CurrentContract.displayName);
            Assert.True(trap.IsConditionMatched(0));
            Assert.False(trap.IsConditionMatched(1));
            Assert.Equal("Catch a horned creature", trap.GetConditionDisplayText(1));

            Assert.True(trap.TryUpgradeTrapTier());
            // Tier 4 is the top: a further upgrade returns false and the tier stays 4.
            Assert.False(trap.TryUpgradeTrapTier());
            Assert.Equal(4, trap.TrapUpgradeTier);
            // One of tier 4's two slots holds the red catch, so the trap still has room for
            // another plain visitor.
            Assert.True(trap.CanAcceptVisitor(Visitor("another")));
        }

        [Fact]
        public void ThePayout_AddsTheRewardsOfMatchedConditions_AndTakesThePenaltiesOfTheOthers()
        {
            var trap = Trap(3, Contract("A", Condition(TrapConditionType.BloodType, 10, 3), Condition(TrapConditionType.HasHorns, 7, 4)));
            trap.BeginDay(1);
            trap.TryCaptureVisitor(Red("red"));

            // Red blood is met, giving +10, and horns are unmet, giving -4, so the total is 6; the
            // blood penalty of 3 and the horn reward of 7 do not count.
            TrapDayPayoutResult payout = trap.BuildDayPayoutResult();

            Assert.Equal(6, payout.totalDelta);
            Assert.Equal(new[] { "Catch a Red blood creature: +10", "Catch a horned creature: -4" }, payout.lines);
            Assert.Equal("A", payout.contractName);
        }

        [Theory]
        [InlineData(TrapConditionType.BloodType, "Catch a Red blood creature")]
        [InlineData(TrapConditionType.HasTail, "Catch a creature with a tail")]
        [InlineData(TrapConditionType.HasHorns, "Catch a horned creature")]
        [InlineData(TrapConditionType.HasWings, "Catch a winged creature")]
        [InlineData(TrapConditionType.HasExtraEyes, "Catch a creature with extra eyes")]
        [InlineData(TrapConditionType.IsCultist, "Catch a cultist")]
        [InlineData(TrapConditionType.SpecificVisitor, "Catch The Miller")]
        public void EachCondition_MatchesItsTrait_AndSaysWhatItAsksFor(TrapConditionType type, string text)
        {
            var progress = Spawn<VisitorProgressManager>("Progress");
            var match = Visitor("match", v =>
            {
                v.bloodType = VisitorBloodType.Red;
                v.hasTail = type == TrapConditionType.HasTail;
                v.hasHorns = type == TrapConditionType.HasHorns;
                v.hasWings = type == TrapConditionType.HasWings;
                v.hasExtraEyes = type == TrapConditionType.HasExtraEyes;
                // The specific visitor's id is padded with spaces here, yet the test expects it to
                // match the condition's visitor with id "miller".
                v.visitorId = type == TrapConditionType.SpecificVisitor ? " miller " : "match";
            });
            if (type == TrapConditionType.IsCultist)
                progress.AddCultistPoints(match, match.cultistPointsRequired);
            var condition = Condition(type);
            // Every condition gets this specific visitor; the SpecificVisitor text names it by its
            // display name.
            condition.specificVisitor = Visitor("miller", v => v.displayName = "The Miller");

            Assert.True(condition.Matches(match));
            // The other visitor has white blood and no traits, so it must fail every condition
            // type.
            Assert.False(condition.Matches(Visitor("other", v => v.bloodType = VisitorBloodType.White)));
            Assert.False(condition.Matches(null));
            Assert.Equal(text, condition.GetDisplayText());
            // A set label replaces the built text.
            condition.label = "Bring me one";
            Assert.Equal("Bring me one", condition.GetDisplayText());
        }

        /// <summary>
        /// A notice board with every text, row, check and slot of its own.
        /// </summary>
        private static TrapNoticeBoardUI Board()
        {
            var board = new GameObject("Board");
            // The board stays inactive while its references are assigned, so the component's Awake
            // and OnEnable run only on SetActive(true), with every field already set.
            board.SetActive(false);
            var ui = board.AddComponent<TrapNoticeBoardUI>();
            GameObject Part(string name) { var go = new GameObject(name); go.transform.SetParent(board.transform, false); return go; }
            TMPro.TextMeshProUGUI Label(string name) => Part(name).AddComponent<TMPro.TextMeshProUGUI>();
            ui.titleText = Label("Title");
            ui.condition1Text = Label("Condition 1");
            ui.condition2Text = Label("Condition 2");
            ui.condition1Row = Part("Row 1");
            ui.condition2Row = Part("Row 2");
            ui.condition1Check = Part("Check 1");
            ui.condition2Check = Part("Check 2");
            ui.slot1Object = Part("Slot 1");
            ui.slot2Object = Part("Slot 2");
            ui.slot1FilledObject = Part("Slot 1 Filled");
            ui.slot2FilledObject = Part("Slot 2 Filled");
            board.SetActive(true);
            return ui;
        }

        /// <summary>
        /// The order is rows 1 and 2, checks 1 and 2, slots 1 and 2, then filled slots 1 and 2.
        /// </summary>
        private static bool[] Shown(TrapNoticeBoardUI b) =>
            new[] { b.condition1Row, b.condition2Row, b.condition1Check, b.condition2Check, b.slot1Object, b.slot2Object, b.slot1FilledObject, b.slot2FilledObject }
                .Select(o => o.activeSelf).ToArray();

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void TheBoard_ReadsTrapInactive_WithoutAContract(int tier, bool withContract)
        {
            var trap = withContract ? Trap(tier, Contract("A")) : Trap(tier);
            trap.BeginDay(1);
            var board = Board();

            Assert.Equal("Trap: inactive", board.titleText.text);
            Assert.Equal("", board.condition1Text.text);
            Assert.All(Shown(board), shown => Assert.False(shown));
        }

        [Fact]
        public void TheBoard_ShowsTheContract_ItsConditionsWithTheirChecks_AndTheFilledSlots()
        {
            var trap = Trap(4, Contract("A"));
            trap.BeginDay(1);
            var board = Board();
            trap.TryCaptureVisitor(Red("red"));
            // One frame step lets the board take up the capture.
            PlayerLoop.Step();

            Assert.Equal("A", board.titleText.text);
            Assert.Equal("Catch a Red blood creature", board.condition1Text.text);
            Assert.Equal("Catch a horned creature", board.condition2Text.text);
            // Both rows and both slots are shown, but only the first condition's check and the
            // first slot's filled mark, for the one red catch.
            Assert.Equal(new[] { true, true, true, false, true, true, true, false }, Shown(board));
        }

        [Fact]
        public void TheLever_StaysDownForItsTimeAfterACapture_AndARefusedCaptureLeavesIt()
        {
            var trap = Trap(1);
            var door = DoorControllerTests.Door();
            var visitor = Visitor("v");
            door.ReceiveVisitor(visitor);
            var lever = new GameObject("Lever");
            // The lever stays inactive while its visuals and the 1 s down time are assigned, for
            // the same reason as the board.
            lever.SetActive(false);
            var controller = lever.AddComponent<TrapController>();
            controller.raisedVisual = new GameObject("Raised");
            controller.neutralVisual = new GameObject("Neutral");
            controller.downVisual = new GameObject("Down");
            controller.downVisualDuration = 1f;
            lever.SetActive(true);
            PlayerLoop.Step();
            // With a visitor at the door, the lever starts raised.
            Assert.True(controller.raisedVisual.activeSelf);

            Assert.False(controller.ActivateForVisitor(Visitor("flyer", v => v.canFly = true)));
            // A refused flyer leaves the lever raised and never down.
            Assert.True(controller.raisedVisual.activeSelf && !controller.downVisual.activeSelf);

            Assert.True(controller.ActivateForVisitor(visitor));
            PlayerLoop.Run(0.9f);
            // At 0.9 s into the 1 s down time the lever is still down; at 1.1 s it is back at
            // neutral.
            Assert.True(controller.downVisual.activeSelf && !controller.neutralVisual.activeSelf);
            PlayerLoop.Run(0.2f);
            Assert.True(controller.neutralVisual.activeSelf && !controller.downVisual.activeSelf);
        }
    }
}
