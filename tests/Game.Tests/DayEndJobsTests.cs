/*
 * Plays the first day in the combat hall and checks what follows the fight. Helpers seat two
 * visitors, win the fight and step frames until the day summary appears, sampling the screen along
 * the way. They build on the door and seating helpers in DoorJobsTests and SeatJobsTests and are
 * meant to run in that order. The tests then check the reward walk and its coins, the day's money
 * and summary, that Continue gates the next day, what the next day resets, and a visitor turning
 * cultist and returning in that form.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The end of the day: the reward scene after the fight, the day's money, the day summary, the next day
    /// and the cult points. The first day: Old Vera in the Oak Chair and the Pale Guest beside her in the
    /// Velvet Armchair, then a fight won against a clawing (noisy) Hollow Wretch with Ember Burst and the
    /// dagger, the trap left empty.
    /// </summary>
    public class DayEndJobsTests : CombatHallTest
    {
        /// <summary>
        /// Inactive objects are included because the summary panel stays hidden until the reward
        /// scene ends.
        /// </summary>
        private static GameObject SummaryPanel => Object.FindFirstObjectByType<DaySummaryUI>(FindObjectsInactive.Include).gameObject;

        /// <summary>
        /// Seats the two first visitors side by side in the front row and walks back to the start.
        /// </summary>
        internal static void SeatVeraAndThePaleGuest()
        {
            // Meets the first visitor at the door and seats them in the Oak Chair, then lets in
            // the second and seats them in the Velvet Armchair. The "Good." reply closes the talk,
            // and S is held for a second to walk back.
            DoorJobsTests.MeetTheSpider();
            SeatJobsTests.LetInTheVisitor();
            Play("ui Oak Chair", "wait 2.5");
            SeatJobsTests.LetInTheVisitor();
            Play("ui Velvet Armchair", "wait 0.2", "ui Good.", "wait 1", "key s 1");
        }

        /// <summary>
        /// Two turns of Ember Burst and a stab; the enemy only claws. The second turn's end kills
        /// it.
        /// </summary>
        internal static void WinTheFight()
        {
            StartFight();
            EnemyOnlyDoes(EnemyActionType.Attack);
            Play("aim Combat Card(Clone)", "click", "aim Ritual Dagger", "click", "ui End Turn", "wait 2");
            // The second End Turn has no wait; WatchTheRewardScene does the waiting.
            Play("aim Combat Card(Clone)", "click", "aim Ritual Dagger", "click", "ui End Turn");
        }

        /// <summary>
        /// Runs frames until the day summary shows, with what the screen showed every quarter
        /// second.
        /// </summary>
        private static List<string> WatchTheRewardScene(System.Action eachFrame = null)
        {
            var screens = new List<string>();
            // Stepping stops as soon as the panel is active, or after 3600 frames. A screen is
            // sampled every 15th frame.
            for (int frame = 0; frame < 60 * 60 && !SummaryPanel.activeInHierarchy; frame++)
            {
                PlayerLoop.Step();
                // The callback runs after each frame, so a test can sample state that exists only
                // briefly.
                eachFrame?.Invoke();
                if (frame % 15 == 0)
                    screens.Add(Play("screen"));
            }
            // Fails if the frame limit ran out before the summary showed.
            Assert.True(SummaryPanel.activeInHierarchy);
            return screens;
        }

        private static void PlayTheFirstDay()
        {
            SeatVeraAndThePaleGuest();
            WinTheFight();
            WatchTheRewardScene();
        }

        private static List<Transform> Coins() =>
            Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name == "Coin(Clone)").ToList();

        [Fact]
        public void AfterTheFight_EachSeatedVisitorWalksByWithTheirLineAndReward_AndTheirCoinsFallIntoTheBox()
        {
            SeatVeraAndThePaleGuest();
            WinTheFight();
            Transform player = The<PlayerStateMachine>().transform;
            Transform box = Find("Coin Box").transform;
            bool stoodAtRewardPoint = false, cameraAtRewardPoint = false;
            int coinsInBox = 0;
            var walks = new Dictionary<string, (float fromZ, float toZ)>();

            List<string> screens = WatchTheRewardScene(() =>
            {
                // Positions are checked only while the player is in the reward state. The flags
                // latch, so being at the point for any one frame is enough.
                if (The<PlayerStateMachine>().CurrentState is PlayerRewardState)
                {
                    stoodAtRewardPoint |= Vector3.Distance(player.position, new Vector3(7f, 0f, 0f)) < 0.01f;
                    cameraAtRewardPoint |= Vector3.Distance(Camera.main.transform.position, new Vector3(7f, 1.6f, 0f)) < 0.01f;
                }
                // Each root silhouette must stay at x = 10 while it walks. For each name the first
                // z seen is kept and the latest z overwrites the second value, giving where the
                // walk started and where it was last seen.
                foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null && t.name.EndsWith("Silhouette(Clone)")))
                {
                    Assert.Equal(10f, t.position.x, 3);
                    float z = t.position.z;
                    walks[t.name] = walks.TryGetValue(t.name, out var w) ? (w.fromZ, z) : (z, z);
                }
                // The highest count seen is kept because the coins are gone by the end, as the
                // check after the scene shows.
                coinsInBox = Mathf.Max(coinsInBox, Coins().Count(c =>
                    Mathf.Abs(c.position.x - box.position.x) < 0.3f && Mathf.Abs(c.position.z - box.position.z) < 0.3f && c.position.y < 0.2f));
            });

            Assert.True(stoodAtRewardPoint);
            Assert.True(cameraAtRewardPoint);
            // Old Vera's reward made her a cultist before the scene began: she walks by in her cultist silhouette.
            Assert.Equal(new[] { "Sister Vera Silhouette(Clone)", "The Pale Guest Silhouette(Clone)" }, walks.Keys.OrderBy(k => k));
            // Every walk must run from below z = -1.9 to above z = 1.9.
            Assert.All(walks.Values, w => Assert.True(w.fromZ < -1.9f && w.toZ > 1.9f, $"{w.fromZ} -> {w.toZ}"));

            // The first screen showing both the visitor's name and the speech text is used, so all
            // the lines come from a single showing.
            string vera = screens.First(s => s.Contains("text Reward Visitor Name: Old Vera") && s.Contains("Reward Speech Text"));
            Assert.Contains("text Reward Speech Text: My bones ache still, dear.", vera);
            Assert.Contains("text Reward Coins: Coins: 6", vera);
            Assert.Contains("text Reward Cult Points: Cult points: 4", vera);
            string pale = screens.First(s => s.Contains("text Reward Visitor Name: The Pale Guest") && s.Contains("Reward Speech Text"));
            Assert.Contains("text Reward Speech Text: I was told the host was generous.", pale);
            Assert.Contains("text Reward Coins: Coins: 4", pale);
            Assert.Contains("text Reward Cult Points: Cult points: 1", pale);

            // Vera's 6 coins and the Pale Guest's 4 must all have landed in the box at once.
            Assert.Equal(10, coinsInBox);
            Assert.Empty(Coins());
            Assert.DoesNotContain("Reward Visitor Name", Play("screen"));
        }

        [Fact]
        public void TheDaysMoney_IsTheVisitorsCoinsAndTheTrapPayoutLessTheRent_AndTheGoldTakesTheLoss()
        {
            SeatVeraAndThePaleGuest();
            WinTheFight();
            List<string> screens = WatchTheRewardScene();

            // Vera's total is 1 base + 0.5 seat + 0 hall + 4.5 from requests (front row 1, comfort
            // 0.5, neighbor 3) = x6, giving 6 coins; her cult points are 1 + 0 + 3 = 4. The Pale
            // Guest's total is 1 + 0.9 + 0 + 3 (neighbors 1, cheap cards 2) = x4.9, which shows as
            // 4 coins.
            Assert.Contains(screens, s => s.Contains("text Reward Details: Base: 1 / Seat: +0.5 / Hall: +0 / Front row: +1 / Cult points: +1 / "
                + "Extra comfort bonus: +0.5 / Cult points: +0 / Seated next to pale_guest: +3 / Cult points: +3 / Battle was noisy / "
                + "Requests total: +4.5 -0 / Cult points earned: 4 / Total: x6 / Coins: 6"));
            Assert.Contains(screens, s => s.Contains("text Reward Details: Base: 1 / Seat: +0.9 / Hall: +0 / Neighbors >= 1: +1 / Cult points: +1 / "
                + "No rare card used / No cards above 1 mana: +2 / Requests total: +3 -0 / Cult points earned: 1 / Total: x4.9 / Coins: 4"));

            // 6 + 4 coins, the unmet contract's -5, the rent of 8.
            Assert.True(Logged("[DayCycleManager] Day economy applied: -3"));
            // The day nets 10 - 5 - 8 = -3, so the gold ends at 97. The summary's Earned of 5
            // already includes the contract's -5, and its profit is 5 - 8 = -3.
            Assert.Equal(97, ShopManager.Instance.gold);
            string summary = Play("screen");
            Assert.Contains("text Summary Earned: Earned: 5", summary);
            Assert.Contains("text Summary Profit: Profit: -3", summary);

            Play("ui Continue", "wait 1");
            Assert.Contains("text Gold Text: Gold: 97", Play("screen"));
        }

        [Fact]
        public void TheDaySummaryShowsTheDaysFigures_AndTheDayGoesOnOnlyAfterContinue()
        {
            PlayTheFirstDay();
            string summary = Play("screen");
            Assert.Contains("text Summary Day: Day 1", summary);
            Assert.Contains("text Summary Result: Victory", summary);
            Assert.Contains("text Summary Earned: Earned: 5", summary);
            Assert.Contains("text Summary Rent: Rent: 8", summary);
            Assert.Contains("text Summary Profit: Profit: -3", summary);
            Assert.Contains("text Summary Trap Contract: Trap contract: Contract: Red Blood and Horns (-5)", summary);
            Assert.Contains("text Summary Trap Details: Catch a Red blood creature: -5", summary);
            Assert.Contains("button Day Continue Button \"Continue\"", summary);
            Assert.Contains("cursor: None visible=True", summary);

            // Thirty seconds with no input must not advance the day: the state, the day index and
            // the player's reward state all hold until Continue is pressed.
            Play("wait 30");
            Assert.Equal(GameFlowState.DaySummary, DayCycleManager.Instance.currentState);
            Assert.Equal(1, DayCycleManager.Instance.CurrentDayIndex);
            Assert.IsType<PlayerRewardState>(The<PlayerStateMachine>().CurrentState);

            Play("ui Continue", "wait 1");
            Assert.False(SummaryPanel.activeSelf);
            Assert.Equal(GameFlowState.FreeRoam, DayCycleManager.Instance.currentState);
            Assert.Equal(2, DayCycleManager.Instance.CurrentDayIndex);
        }

        [Fact]
        public void TheNextDay_StartsClearedWithThePlayerAtTheDayStart_NewVisitorsANewShopAndTheDayMusic()
        {
            // A merchant that is in no schedule serves only as the key for the shop's stock. After
            // Continue, the test checks by reference that the stock was rebuilt.
            VisitorData merchant = ScriptableObject.CreateInstance<VisitorData>();
            merchant.visitorId = "peddler";
            merchant.isMerchant = true;
            PlayTheFirstDay();
            ShopManager.MerchantShopState firstStock = ShopManager.Instance.GetOrCreateMerchantState(merchant);
            // The laid card is kept so the test can confirm, through Unity's destroyed-object
            // equality, that the new day removed it.
            GameObject laidCard = Find("Card Ember Burst");
            Assert.NotNull(laidCard);

            Play("ui Continue", "wait 1");

            Assert.All(SeatingManager.Instance.assignments, a => Assert.False(a.occupied));
            Assert.Empty(Object.FindObjectsByType<VisitorActor>(FindObjectsSortMode.None));
            Assert.Empty(The<SpellPedestal>().GetPreparedCards());
            Assert.True(laidCard == null);
            Assert.DoesNotContain(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name.EndsWith("Silhouette(Clone)") || t.name == "Coin(Clone)");
            Assert.False(The<RewardSummaryUI>().rootPanel.activeSelf);

            string screen = Play("screen");
            Assert.Contains("camera: pos (0.00, 1.60, 0.00)", screen);
            Assert.Contains("cursor: Locked visible=False", screen);
            Assert.IsType<PlayerMoveState>(The<PlayerStateMachine>().CurrentState);
            Assert.Equal(Vector3.zero, The<PlayerStateMachine>().transform.position);
            // The trap manager counts days from 1 and reads 2, while the visitor manager plans
            // schedule entry 1, the second day.
            Assert.Equal(2, The<TrapManager>().CurrentDayIndex);
            Assert.Equal(1, VisitorManager.Instance.currentDayIndex);
            Assert.True(Logged("[VisitorManager] Day 1 planned with"));
            Assert.NotSame(firstStock, ShopManager.Instance.GetOrCreateMerchantState(merchant));
            Assert.True(Sounding("Day Music"));
            Assert.False(Sounding("Battle Music"));

            Play("wait 1");
            Assert.Equal("The Horned Man", The<DoorController>().GetCurrentVisitorData().displayName);
            // The player turns toward the door, walks to it, then looks at it, where a line greets
            // them after three seconds.
            Play("look 1350 0", "key w 1");
            Assert.Contains("text Line: You made it through a day.", Play("look 0 600", "wait 3", "screen"));
        }

        [Fact]
        public void AVisitorReachingTheirCultPoints_BecomesACultist_AndComesBackInTheirCultistForm()
        {
            // Vera is the first fixed visitor of the first day's schedule entry; the second fixed
            // visitor must not turn cultist.
            List<VisitorData> firstDay = VisitorManager.Instance.daySchedule[0].fixedVisitors;
            VisitorData vera = firstDay[0];
            PlayTheFirstDay();
            // Her 4 points pass the 3 she needs, so she becomes a cultist during the first day's
            // reward scene.
            Assert.True(Logged("[VisitorProgressManager] Old Vera became cultist. Points: 4/3"));
            Assert.True(VisitorProgressManager.Instance.IsCultist(vera));
            Assert.False(VisitorProgressManager.Instance.IsCultist(firstDay[1]));

            // After Continue the player walks to the door and sends away the first visitor, which
            // brings Vera up next.
            Play("ui Continue", "wait 1", "look 1350 0", "key w 1", "wait 1");
            SeatJobsTests.SendAwayTheVisitor();
            Assert.Same(vera, The<DoorController>().GetCurrentVisitorData());
            Assert.Equal("Sister Vera Silhouette(Clone)", Find("Silhouette Anchor").transform.GetChild(0).name);

            Play("key e", "wait 1");
            DoorJobsTests.Press("Chain Button");
            DoorJobsTests.Press("Open Button");
            Assert.Contains("text Line: The thread has chosen me, dear.", Play("screen"));
            VisitorActor sister = The<DoorController>().CurrentVisitorActor;
            Assert.Equal("Sister Vera(Clone)", sister.name);
            Assert.Equal("Sister Vera", sister.data.displayName);
            // The actor's data is the cultist form, while BaseData is the same VisitorData the
            // schedule holds.
            Assert.Same(vera, sister.BaseData);

            Play("ui Come in.", "wait 0.5", "ui Oak Chair", "wait 0.5");
            // The seat still records her by the base visitor id.
            Assert.Equal("vera", SeatingManager.Instance.GetOccupantIdAt(0));
            Assert.Equal(VisitorActor.ActorState.Seated, sister.state);

            // When the day's fight is won she walks by in her cultist silhouette.
            var walkers = new HashSet<string>();
            // The sequence is started directly without a fight; only her cultist silhouette may
            // walk by.
            DayCycleManager.Instance.BeginPostCombatSequence(true, null);
            WatchTheRewardScene(() => walkers.UnionWith(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
                .Where(t => t.parent == null && t.name.EndsWith("Silhouette(Clone)")).Select(t => t.name)));
            Assert.Equal(new[] { "Sister Vera Silhouette(Clone)" }, walkers);
        }
    }
}
