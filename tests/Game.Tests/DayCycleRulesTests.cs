/*
 * Tests day-cycle parts outside the hall. Each test builds only the components it needs with
 * Spawn, setting fields by name, and advances time with PlayerLoop.Run. The checks cover
 * DaySummaryUI's texts and its continue gate, and how DayCycleManager.BeginPostCombatSequence
 * moves to the next day: the day index, the visitor schedule entry it plans, where the player ends
 * up, and rent being applied once per day even when the call is repeated.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The day's end outside the hall: the summary panel, the economy step and the move to the next
    /// day.
    /// </summary>
    public class DayCycleRulesTests : WorldTest
    {
        private static TextMeshProUGUI Label(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();

        [Fact]
        public void TheSummaryOfALostDayWithoutAContract_SaysSo_AndIsReadyOnlyAfterContinueIsPressedForThatShowing()
        {
            Button continueButton = new GameObject("Continue").AddComponent<Button>();
            DaySummaryUI summary = Spawn<DaySummaryUI>("Summary",
                ("dayText", Label("Day")), ("resultText", Label("Result")), ("coinsText", Label("Earned")), ("rentText", Label("Rent")),
                ("profitText", Label("Profit")), ("trapContractText", Label("Trap")), ("trapDetailsText", Label("Trap details")),
                ("continueButton", continueButton));
            var day = new DayRewardResult
            {
                dayIndex = 3, playerWon = false, totalCoinsEarned = 4, rentToPay = 8, profitAfterRent = -4,
                trapContractName = null, trapDelta = 0, trapSummaryLines = new List<string>()
            };
            // Hiding first means Show starts from a hidden panel, as it would after a previous
            // day.
            summary.Hide();

            summary.Show(day);
            Assert.True(summary.gameObject.activeSelf);
            // With no contract name the trap line reads "none", and with no summary lines the
            // details text is empty.
            Assert.Equal(new[] { "Day 3", "Defeat", "Earned: 4", "Rent: 8", "Profit: -4", "Trap contract: none", "" },
                new[] { summary.dayText, summary.resultText, summary.coinsText, summary.rentText, summary.profitText, summary.trapContractText, summary.trapDetailsText }.Select(t => t.text));
            Assert.False(summary.IsReadyToContinue);

            // Pressing Continue sets the ready flag; a later Show clears it, so readiness belongs
            // to a single showing.
            continueButton.onClick.Invoke();
            Assert.True(summary.IsReadyToContinue);
            summary.Show(day);
            Assert.False(summary.IsReadyToContinue);
        }

        /// <summary>
        /// The planned entry is the new day's index minus one, capped at the last schedule entry.
        /// Day 2 becomes 3, so 3 - 1 = 2, capped to 1 with two entries. With no entries nothing is
        /// planned, the index is -1 and the empty-schedule log appears.
        /// </summary>
        [Theory]
        [InlineData(2, 2, 1)]
        [InlineData(0, 1, -1)]
        public void TheNextDay_PlansTheScheduleEntryOfItsDay_TheLastOnePastTheEnd_OrNoneWithoutASchedule(int scheduleDays, int startDay, int plannedIndex)
        {
            var schedule = Enumerable.Range(0, scheduleDays).Select(_ => new VisitorDay()).ToList();
            DayCycleManager dayCycle = Spawn<DayCycleManager>("Day cycle", ("currentDayIndex", startDay));
            VisitorManager visitors = Spawn<VisitorManager>("Visitors", ("daySchedule", schedule), ("blockInitialArrivals", false));
            // A tenth of a second lets the spawned components run their first frames before the
            // sequence starts.
            PlayerLoop.Run(0.1f);

            dayCycle.BeginPostCombatSequence(true, null);
            PlayerLoop.Run(2f);

            Assert.Equal(startDay + 1, dayCycle.CurrentDayIndex);
            Assert.Equal(GameFlowState.FreeRoam, dayCycle.currentState);
            Assert.Equal(plannedIndex, visitors.currentDayIndex);
            Assert.Equal(scheduleDays == 0, Logs.Any(l => l.text == "[DayCycleManager] VisitorManager.daySchedule is empty."));
        }

        [Fact]
        public void TheNextDay_WithoutADayStartPoint_LeavesThePlayerAtTheRewardPoint_BackInFreeRoam()
        {
            var player = new GameObject("Player");
            player.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            player.AddComponent<PlayerMotor>();
            PlayerStateMachine machine = player.AddComponent<PlayerStateMachine>();
            player.transform.position = new Vector3(3f, 0f, 3f);
            Transform reward = new GameObject("Reward point").transform;
            reward.position = new Vector3(5f, 0f, 0f);
            // Only the reward spawn point is set; there is no day start point.
            Spawn<PlayerSpawnManager>("Spawn points", ("rewardSpawnPoint", reward));
            DayCycleManager dayCycle = Spawn<DayCycleManager>("Day cycle");
            PlayerLoop.Run(0.1f);

            dayCycle.BeginPostCombatSequence(true, null);
            PlayerLoop.Run(0.1f);
            // Shortly after the sequence starts, the player is in the reward state at the reward
            // point.
            Assert.IsType<PlayerRewardState>(machine.CurrentState);
            Assert.Equal(reward.position, player.transform.position);

            // Once the next day begins, no start point exists to move the player to, so they stay
            // at the reward point but are back in the move state.
            PlayerLoop.Run(2f);
            Assert.Equal(reward.position, player.transform.position);
            Assert.IsType<PlayerMoveState>(machine.CurrentState);
            Assert.Equal(GameFlowState.FreeRoam, dayCycle.currentState);
        }

        [Fact]
        public void AFightsEndArrivingWhileTheDayEnds_IsIgnored_ButTheNextDaysEndCountsAgain()
        {
            ShopManager shop = Spawn<ShopManager>("Shop");
            Spawn<DayRewardBuilder>("Day reward", ("baseRentToPay", 8));
            DayCycleManager dayCycle = Spawn<DayCycleManager>("Day cycle");
            PlayerLoop.Run(0.1f);

            // The second call arrives half a second into the first sequence and must be ignored.
            // Only one rent of 8 is taken, leaving gold at 92 and the day at 2.
            dayCycle.BeginPostCombatSequence(true, null);
            PlayerLoop.Run(0.5f);
            dayCycle.BeginPostCombatSequence(true, null);
            PlayerLoop.Run(2f);
            Assert.Equal(92, shop.gold);
            Assert.Equal(2, dayCycle.CurrentDayIndex);

            // A lost fight on the next day still charges rent (92 - 8 = 84). The log count of two
            // shows that the ignored call applied nothing.
            dayCycle.BeginPostCombatSequence(false, null);
            PlayerLoop.Run(2f);
            Assert.Equal(84, shop.gold);
            Assert.Equal(3, dayCycle.CurrentDayIndex);
            Assert.Equal(2, Logs.Count(l => l.text == "[DayCycleManager] Day economy applied: -8"));
        }
    }
}
