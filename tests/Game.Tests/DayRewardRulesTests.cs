/*
 * Tests how the day's reward builder turns seated visitors and the last fight into coins, cult
 * points and text lines. Each test builds a hall of four slots in two rows and assigns this
 * class's report to the combat manager. It then seats visitors whose data carries requests built
 * as scriptable objects, spawns a builder and reads its day result. The theory changes one request
 * kind at a time by editing the report and the seating before the builder runs. The hall and the
 * report assignment must be in place before any visitor is seated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// DayRewardBuilder's money: per visitor (base, seat comfort, hall comfort, each kind of request
    /// against the fight's report and the seats) and per day (the rent).
    /// </summary>
    public class DayRewardRulesTests : WorldTest
    {
        /// <summary>
        /// Slot fills this list in creation order, and Seat turns a slot id into an index here, so
        /// this order is the order the seating manager is given.
        /// </summary>
        private readonly List<SeatSlot> slots = new List<SeatSlot>();
        private SeatingManager seating;

        /// <summary>
        /// A fight won against a level 2 undead in 3 turns, hit 3 times, with common one-mana
        /// cards, quietly.
        /// </summary>
        private readonly CombatBattleReport report = new CombatBattleReport
        {
            enemyName = "Wretch",
            enemyLevel = 2,
            enemyTags = new List<string> { "undead" },
            playerWon = true,
            turnsTaken = 3,
            enemyHitCount = 3,
            events = { "card_rarity:Common", "card_cost:1" }
        };

        /// <summary>
        /// The front row F1 (comfort 0) beside F2 (comfort 1.6); the back row B1 beside B2 (both
        /// comfort 0).
        /// </summary>
        private void StartHall()
        {
            // Spawned before any reward is built, because the theory reads cult points back from
            // its instance.
            Spawn<VisitorProgressManager>("Visitor progress");
            // F2 has the only seat comfort above zero, so visitors in F1 or the back row get no
            // seat term.
            SeatSlot f1 = Slot("F1", true, 0f), f2 = Slot("F2", true, 1.6f), b1 = Slot("B1", false, 0f), b2 = Slot("B2", false, 0f);
            // Neighbours are paired only within a row, which matches the neighbourOf map in the
            // theory.
            f1.neighborSlots = new[] { f2 };
            f2.neighborSlots = new[] { f1 };
            b1.neighborSlots = new[] { b2 };
            b2.neighborSlots = new[] { b1 };
            // Spawned after all four slots exist, so it receives the full list in the order F1,
            // F2, B1, B2.
            seating = Spawn<SeatingManager>("Seating", ("slots", slots));

            CombatManager combat = Spawn<CombatManager>("Combat");
            // The report is assigned through reflection on the LastBattleReport property, and the
            // theory edits the report's fields after this call but before the builder runs.
            typeof(CombatManager).GetProperty(nameof(CombatManager.LastBattleReport)).SetValue(combat, report);
        }

        private SeatSlot Slot(string id, bool front, float comfort)
        {
            // Each seat gets its own data asset, whose name, id and display name are all the slot
            // id plus " seat", for example "F2 seat".
            SeatData data = ScriptableObject.CreateInstance<SeatData>();
            data.name = data.seatId = data.displayName = id + " seat";
            data.comfort = comfort;
            SeatObject seat = Spawn<SeatObject>(id + " seat", ("data", data));
            // Each slot is spawned with its id, its row flag and an already placed seat object.
            SeatSlot slot = Spawn<SeatSlot>(id, ("slotId", id), ("isFrontRow", front), ("placedSeat", seat));
            slots.Add(slot);
            return slot;
        }

        /// <summary>
        /// A visitor with these requests, seated in the slot with that id.
        /// </summary>
        private VisitorActor Seat(string id, string slotId, params VisitorRequest[] requests)
        {
            // Name, id and display name all equal the given id, but ResultOf matches results by
            // this data object rather than by id.
            VisitorData data = ScriptableObject.CreateInstance<VisitorData>();
            data.name = data.visitorId = data.displayName = id;
            data.requests = requests.ToList();
            VisitorActor actor = new GameObject(id).AddComponent<VisitorActor>();
            actor.Initialize(data);
            // FindIndex gives -1 for an unknown slot id, so only the four ids created by StartHall
            // are used.
            seating.SeatVisitor(actor, slots.FindIndex(s => s.slotId == slotId));
            return actor;
        }

        private static T Make<T>(Action<T> setup = null) where T : VisitorRequest
        {
            // setup runs on the new instance before it is returned, which lets callers fill in
            // tiers or ids; without setup the request keeps its defaults.
            T request = ScriptableObject.CreateInstance<T>();
            setup?.Invoke(request);
            return request;
        }

        /// <summary>
        /// Maps a theory row's kind name to a request set up for that row's situations, and an
        /// unknown name throws, so a misspelt row fails instead of testing nothing.
        /// </summary>
        private static VisitorRequest Request(string kind) => kind switch
        {
            "FrontRow" => Make<FrontRowBonusRequest>(),
            "BackRow" => Make<BackRowBonusRequest>(),
            "ComfortSeatExtra" => Make<ComfortSeatExtraBonusRequest>(),
            "NeighborCountTier" => Make<NeighborCountTierBonusRequest>(r => r.tiers.Add(new NeighborBonusTier { minNeighbors = 1, bonus = 1f, cultistPoints = 1 })),
            "NoNeighbors" => Make<NoNeighborsBonusRequest>(),
            "SpecificNeighbor" => Make<SpecificNeighborBonusRequest>(r => r.requiredNeighborVisitorId = "pale_guest"),
            "BattleWonFlat" => Make<BattleWonFlatBonusRequest>(),
            "EnemyLevelScaledReward" => Make<EnemyLevelScaledRewardRequest>(),
            "EnemyHitCountTier" => Make<EnemyHitCountTierBonusRequest>(r =>
            {
                // The tiers start at 1 and 3 hits; with the report's 3 hits the row expects the 3+
                // tier's line and 2 cult points, which equals maxCultPointsFromHits.
                r.tiers.Add(new HitCountBonusTier { minHits = 1, bonus = 1f });
                r.tiers.Add(new HitCountBonusTier { minHits = 3, bonus = 2f });
                r.maxCultPointsFromHits = 2;
            }),
            "LongBattleTurn" => Make<LongBattleTurnBonusRequest>(),
            "MaxPlayedCardRarity" => Make<MaxPlayedCardRarityBonusRequest>(),
            "NoEnemyTag" => Make<NoEnemyTagBonusRequest>(r => r.forbiddenTag = "plant"),
            "NoExpensiveCards" => Make<NoExpensiveCardsBonusRequest>(),
            "NoisyBattle" => Make<NoisyBattleBonusRequest>(),
            "QuietBattle" => Make<QuietBattleBonusRequest>(),
            "BurningApplied" => Make<BurningAppliedBonusRequest>(),
            _ => throw new ArgumentException(kind)
        };

        /// <summary>
        /// Single throws if the visitor has no result or more than one, so the test fails rather
        /// than reading the wrong entry.
        /// </summary>
        private VisitorRewardResult ResultOf(DayRewardResult day, VisitorActor actor) =>
            day.visitorResults.Single(r => r.visitorData == actor.data);

        /// <summary>
        /// The situation, in words: seat=slot (F1 by default), neighbour=visitor id in the seat beside,
        /// won=false, level=n, tag=t (replaces the enemy's tags), hits=n, turns=n, event=e (added to the report).
        /// </summary>
        [Theory]
        [InlineData("FrontRow", "seat=B1", false, 1, 0, "Not seated in front row")]
        [InlineData("BackRow", "seat=B1", true, 3, 0, "Back row: +2")]
        [InlineData("BackRow", "seat=F1", false, 0, 0, "Not seated in back row")]
        [InlineData("ComfortSeatExtra", "seat=F1", false, 1, 0, "Seat was not comfortable enough")]
        [InlineData("NeighborCountTier", "", false, 1, 0, "No neighbors")]
        [InlineData("NoNeighbors", "", true, 3, 0, "No neighbors: +2")]
        [InlineData("NoNeighbors", "seat=B1 neighbour=stranger", false, 0, 0, "Had neighbors")]
        [InlineData("SpecificNeighbor", "neighbour=stranger", false, 1, 0, "Was not seated next to pale_guest")]
        [InlineData("BattleWonFlat", "", true, 2, 0, "Won battle: +1")]
        [InlineData("BattleWonFlat", "won=false", false, 1, 0, "Did not win battle")]
        [InlineData("EnemyLevelScaledReward", "", true, 3, 2, "Strong creature: +2")]
        [InlineData("EnemyLevelScaledReward", "level=1 tag=Boss", true, 9, 8, "Strong creature: +8")]
        [InlineData("EnemyLevelScaledReward", "level=5", false, 1, 0, "Creature was too weak")]
        [InlineData("EnemyLevelScaledReward", "won=false", false, 1, 0, "No strong victory shown")]
        [InlineData("EnemyHitCountTier", "", true, 4, 2, "Enemy hit 3+ times: +2")]
        [InlineData("EnemyHitCountTier", "hits=0", false, 1, 0, "Enemy was not struck enough times")]
        [InlineData("LongBattleTurn", "turns=5", true, 3, 2, "Long battle: 5 turns, +2")]
        [InlineData("LongBattleTurn", "turns=1", false, 1, 0, "Battle was too short (1 turns)")]
        [InlineData("MaxPlayedCardRarity", "event=card_rarity:Rare", true, 3, 2, "Highest card rarity Rare: +2")]
        [InlineData("NoEnemyTag", "", true, 3, 2, "Enemy had no 'plant' tag: +2")]
        [InlineData("NoEnemyTag", "tag=Plant", false, 1, 0, "Enemy had forbidden tag: plant")]
        [InlineData("NoExpensiveCards", "event=card_cost:2", false, 0, 0, "Used card costing more than 1")]
        [InlineData("NoisyBattle", "event=battle_noise", true, 3, 0, "Noisy battle: +2")]
        [InlineData("NoisyBattle", "", false, 1, 0, "Battle was too quiet")]
        [InlineData("QuietBattle", "", true, 3, 0, "Quiet battle: +2")]
        [InlineData("BurningApplied", "event=status_burn_applied", true, 3, 2, "Burning was applied: +2")]
        [InlineData("BurningApplied", "", false, 1, 0, "No burning was applied")]
        public void EachRequestKind_PaysOrFails_AgainstTheFightAndTheSeats(string kind, string situation, bool success, int coins, int cultPoints, string line)
        {
            // Rows give coins over a base of 1, for example "BackRow" in B1 expects 1 + 2 = 3 and
            // "BattleWonFlat" expects 1 + 1 = 2. A failed request that does not zero the reward
            // leaves 1, and a row expecting 0 coins is one whose failure zeroes the reward.
            StartHall();
            // Defaults are F1, whose comfort is 0, and a won fight.
            string seat = "F1";
            bool won = true;
            // Gives each slot's partner in its row, where the named neighbour is seated beside the
            // guest.
            var neighbourOf = new Dictionary<string, string> { { "F1", "F2" }, { "F2", "F1" }, { "B1", "B2" }, { "B2", "B1" } };
            string neighbour = null;
            // Situation words are key=value pairs separated by spaces, and an empty string leaves
            // every default in place.
            foreach (string part in situation.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting into at most two parts means only the first '=' separates key from
                // value, and keys the switch does not name are ignored.
                string[] kv = part.Split('=', 2);
                switch (kv[0])
                {
                    case "seat": seat = kv[1]; break;
                    case "neighbour": neighbour = kv[1]; break;
                    case "won": won = bool.Parse(kv[1]); break;
                    // xUnit creates a new class instance for each case, so these edits start from
                    // the report field's initial values every time.
                    case "level": report.enemyLevel = int.Parse(kv[1]); break;
                    // Replaces the whole tag list, so "tag=Plant" or "tag=Boss" also drops
                    // "undead".
                    case "tag": report.enemyTags = new List<string> { kv[1] }; break;
                    case "hits": report.enemyHitCount = int.Parse(kv[1]); break;
                    case "turns": report.turnsTaken = int.Parse(kv[1]); break;
                    // Events are appended, so the report's two initial events stay alongside the
                    // added one.
                    case "event": report.events.Add(kv[1]); break;
                }
            }
            // Kept in step with the won flag passed to BuildDayResult below.
            report.playerWon = won;
            VisitorActor guest = Seat("guest", seat, Request(kind));
            // The test expects the speech line to be picked by whether the single request was
            // satisfied.
            guest.data.rewardSatisfiedLine = "Pleased.";
            guest.data.rewardUnsatisfiedLine = "Displeased.";
            if (neighbour != null)
                Seat(neighbour, neighbourOf[seat]);

            VisitorRewardResult result = ResultOf(Spawn<DayRewardBuilder>("Builder").BuildDayResult(won), guest);

            // With one request, the counts must be either (1, 0) or (0, 1).
            Assert.Equal((success ? 1 : 0, success ? 0 : 1), (result.satisfiedRequestsCount, result.failedRequestsCount));
            Assert.Equal(coins, result.coins);
            Assert.Equal(cultPoints, result.cultistPointsEarned);
            // The cult points must also be recorded against the guest's data in the progress
            // manager.
            Assert.Equal(cultPoints, VisitorProgressManager.Instance.GetCultistPoints(guest.data));
            Assert.Contains(line, result.modifierLines);
            // The zeroing line must appear exactly when the expected coins are 0, and in no other
            // row.
            Assert.Equal(coins == 0, result.modifierLines.Contains("Reward zeroed by failed strict request"));
            Assert.Equal(success ? "Pleased." : "Displeased.", result.speechLine);
        }

        [Fact]
        public void AVisitorsCoins_AreTheirBase_TheSeatsAndTheHallsComfort_AndTheirRequests_RoundedDown_OnlyForSeatedVisitors()
        {
            StartHall();
            // Comfort level 2 at 0.25 per level is expected to show as "Hall: +0.5".
            Spawn<HallComfortManager>("Hall comfort", ("comfortLevel", 2), ("bonusPerLevel", 0.25f));
            // F2 supplies the 1.6 seat term, and the default report is quiet, so the noisy request
            // fails.
            VisitorActor guest = Seat("guest", "F2", Make<BattleWonFlatBonusRequest>(), Make<NoisyBattleBonusRequest>());
            guest.data.baseRewardMultiplier = 1.5f;
            VisitorActor standing = Seat("standing", "B1", Make<BattleWonFlatBonusRequest>());
            // Set to Accepted after being seated in B1, and the test expects this visitor to be
            // left out of the results.
            standing.state = VisitorActor.ActorState.Accepted;

            DayRewardResult day = Spawn<DayRewardBuilder>("Builder").BuildDayResult(true);

            VisitorRewardResult result = Assert.Single(day.visitorResults);
            Assert.Same(guest.data, result.visitorData);
            // 1.5 base + 1.6 seat + 0.5 hall + 1 for the win; the quiet fight pays nothing and takes nothing.
            Assert.Equal(4.6f, result.totalMultiplier, 4);
            // The 4.6 total rounds down to 4 coins, which is also the day's total because only one
            // visitor counts.
            Assert.Equal(4, result.coins);
            Assert.Equal(new[] { "Base: 1.5", "Seat: +1.6", "Hall: +0.5", "Won battle: +1", "Battle was too quiet",
                "Requests total: +1 -0", "Cult points earned: 0", "Total: x4.6", "Coins: 4" }, result.modifierLines);
            Assert.Equal(4, day.totalCoinsEarned);
        }

        [Fact]
        public void SatisfyingEveryRequest_AddsTheVisitorsCultBonus()
        {
            StartHall();
            // The theory rows show no cult points for either kind, so the 2 expected below comes
            // only from the all-satisfied bonus, and the default won quiet fight meets both
            // requests.
            VisitorActor guest = Seat("guest", "F1", Make<BattleWonFlatBonusRequest>(), Make<QuietBattleBonusRequest>(r => r.zeroRewardOnFailure = false));
            guest.data.cultistPointsOnAllRequestsSucceeded = 2;

            VisitorRewardResult result = ResultOf(Spawn<DayRewardBuilder>("Builder").BuildDayResult(true), guest);

            Assert.Equal(2, result.cultistPointsEarned);
            Assert.Contains("All requests satisfied cult bonus: +2", result.modifierLines);
        }

        /// <summary>
        /// One visitor earns 3 coins (1 base, 1.6 seat, 1 for the win) and there is no trap in the hall: the
        /// day's profit is that less the rent, even below zero.
        /// </summary>
        [Fact]
        public void TheDaysEarnings_AreTheVisitorsCoins_AndTheProfitIsThatLessTheRent_EvenBelowZero()
        {
            StartHall();
            Seat("guest", "F2", Make<BattleWonFlatBonusRequest>());

            // A rent of 8 against 3 coins earned gives 3 - 8 = -5.
            DayRewardResult day = Spawn<DayRewardBuilder>("Builder", ("baseRentToPay", 8)).BuildDayResult(true);

            Assert.Equal(3, day.totalCoinsEarned);
            Assert.Equal(8, day.rentToPay);
            Assert.Equal(-5, day.profitAfterRent);
            // No trap manager is spawned, and the day is expected to name no trap contract and
            // show a trap change of 0.
            Assert.Null(day.trapContractName);
            Assert.Equal(0, day.trapDelta);
        }
    }
}
