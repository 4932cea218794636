/*
 * Tests combat rules by scripted play in the combat hall. Each test stages the scene with helpers
 * inherited from CombatHallTest, such as StartFight, EnemyOnlyDoes, FaceBack and LayShelfCard. It
 * then drives input through Play command strings like "down e", "wait 0.5" or "ui End Turn", and
 * reads the outcome back from Combat, Stats, Enemy, the scene and the log. The areas covered are
 * the ritual hold's cancel paths, what each enemy action does, card uses and mana, cultist visitor
 * buffs, and the teardown after a lost fight.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The ritual hold's ways to end without a fight.
    /// </summary>
    public class RitualHoldTests : CombatHallTest
    {
        /// <summary>
        /// Two cases share one check. In the first, E is released half a second into the hold and
        /// no message is expected. In the second, the player backs away with E still down and must
        /// get the moved-too-far log. Either way the progress bar and its canvas must read zero
        /// afterwards.
        /// </summary>
        [Theory]
        [InlineData("up e", "")]
        [InlineData("down s", "[RitualStand] Hold canceled: player moved too far.")]
        public void LettingGoOrWalkingAway_EmptiesTheProgressAndNoFightStarts(string action, string log)
        {
            // A card is laid in shelf slot 0 so the pedestal has something to hold for; the
            // empty-pedestal test below shows the hold is blocked without one.
            FaceBack();
            LayShelfCard(0);
            FaceStandFromBack();
            var stand = The<RitualStand>();

            // E is pressed and held for half a second to start the hold, then the case's action
            // runs, and 0.3 seconds lets the cancel take effect before the bar is read.
            Play("down e", "wait 0.5", action, "wait 0.3");

            Assert.Equal(0f, stand.progressFillImage.fillAmount);
            Assert.Equal(0f, stand.progressCanvasGroup.alpha);
            // An empty expected log means the case checks no message and relies on the emptied bar
            // alone.
            if (log != "")
                Assert.True(Logged(log));
            // Both keys are released and two seconds pass, long enough for a hold that kept
            // counting in the background to complete and start combat.
            Play("up e", "up s", "wait 2");
            Assert.False(Combat.IsInCombat());
            Assert.False(Logged("[RitualStand] Ritual hold complete."));
        }

        [Fact]
        public void AnEmptyPedestal_BlocksTheHoldWithItsReason()
        {
            // No card is laid here, so the pedestal is empty when E is held for two seconds.
            FaceBack();
            FaceStandFromBack();

            Play("key e 2", "wait 1");

            Assert.True(Logged("[RitualStand] Ritual blocked: No cards on the pedestal."));
            Assert.False(Logged("[RitualStand] Ritual hold started."));
            Assert.False(Combat.IsInCombat());
        }

        [Fact]
        public void TakingTheLastCardOffDuringTheHold_CancelsItWithTheReason()
        {
            FaceBack();
            LayShelfCard(0);
            FaceStandFromBack();

            // Holding E, turn to the laid card in slot 0 (8.5° right of straight back, 10.6° down) and pick it up.
            Play("down e", "wait 0.3", "look -365 -106", "mousedown", "wait 0.1");

            // Lifting the only card off the pedestal while E is still held must cancel the hold,
            // and the log carries the same reason the empty-pedestal block gives.
            Assert.True(Find("Card Ember Burst").GetComponent<DraggableObject>().IsDragging);
            Assert.True(Logged("[RitualStand] Hold canceled: No cards on the pedestal."));
            Play("wait 2");
            Assert.False(Combat.IsInCombat());
        }
    }

    /// <summary>
    /// What each enemy action does on the enemy's turn.
    /// </summary>
    public class EnemyActionTests : CombatHallTest
    {
        /// <summary>
        /// Each case pairs an action with the player health and enemy armor expected after one
        /// enemy turn. The armor action is the only case where the enemy keeps armor afterwards
        /// (1). Only the brand case leaves a status on the player: its burn.
        /// </summary>
        [Theory]
        [InlineData(EnemyActionType.Attack, 8, 0)]
        [InlineData(EnemyActionType.GainArmorAndStrikeWithArmor, 9, 1)]
        [InlineData(EnemyActionType.ApplyBurnWithBonusIfAlreadyBurning, 9, 0)]
        [InlineData(EnemyActionType.ApplyPlayerVulnerabilityAndMultiHit, 6, 0)]
        [InlineData(EnemyActionType.TripleElementStrike, 7, 0)]
        public void EachAction_HitsThePlayerItsOwnWay(EnemyActionType type, int playerHealth, int enemyArmor)
        {
            StartFight();
            EnemyOnlyDoes(type);
            // The action's name is read so the report event can be matched as "enemy_action:" plus
            // that name.
            string name = Enemy.actions[0].name;

            // End Turn hands the turn to the enemy; two seconds cover its action and the turn
            // coming back.
            Play("ui End Turn", "wait 2");

            Assert.Contains("enemy_action:" + name, Combat.LastBattleReport.events);
            Assert.Equal(playerHealth, Stats.health);
            Assert.Equal(enemyArmor, Enemy.armor);
            // The vulnerability lasts the one turn it doubled the hits in; the brand's burn outlasts it.
            Assert.Empty(Stats.ActiveVulnerabilities);
            Assert.Equal(type == EnemyActionType.ApplyBurnWithBonusIfAlreadyBurning, Stats.HasEffectType(StatusEffectType.Burn));
        }

        [Fact]
        public void Brand_HitsABurningPlayerHarder()
        {
            StartFight();
            EnemyOnlyDoes(EnemyActionType.ApplyBurnWithBonusIfAlreadyBurning);

            // Two full enemy turns. The first leaves the player at 9, as the single-turn case for
            // this action shows; the second costs 3 more, leaving 6.
            Play("ui End Turn", "wait 2", "ui End Turn", "wait 2");

            // Turn 1: brand, burn tick 1. Turn 2: bonus 2 on the burning player, brand again, burn tick 1.
            Assert.Equal(6, Stats.health);
        }

        [Fact]
        public void TheAnnouncedAction_ShowsOnTheHudBannerThenLeaves()
        {
            StartFight();
            EnemyOnlyDoes(EnemyActionType.Attack);

            // The banner is read 0.6 seconds after the turn passes, and must be gone 1.5 seconds
            // after that.
            Assert.Contains("text Enemy Action Title: CLAW", Play("ui End Turn", "wait 0.6", "screen"));
            Assert.DoesNotContain("Enemy Action Title", Play("wait 1.5", "screen"));
        }
    }

    /// <summary>
    /// Which cards can be played, and how often.
    /// </summary>
    public class CombatCardTests : CombatHallTest
    {
        [Fact]
        public void AnUnlimitedCard_ShowsInfinityAndIsPlayedAsLongAsManaLasts()
        {
            StartFight();
            CombatCardView ash = CardView("Ash Whisper");

            // Four clicks are made on purpose: the fourth finds no mana left and must play
            // nothing. The report therefore counts three plays, and the card stays in the hand
            // because its uses never run out.
            for (int i = 0; i < 4; i++)
            {
                ClickOn(ash);
                Play("wait 0.3");
            }

            Assert.Equal(0, Combat.GetCurrentMana());
            Assert.Equal(3, Combat.LastBattleReport.events.Count(e => e == "card_played"));
            Assert.True(ash.gameObject.activeSelf);
            Assert.Equal("∞", ash.usesText.text);
        }

        [Fact]
        public void ACardRunOutOfUses_LeavesTheHand()
        {
            StartFight();
            CombatCardView cinder = CardView("Cinder Rite");

            ClickOn(cinder);
            Play("wait 0.5");

            // Slot 1 of the hand holds the one-use card; a single play brings its uses to 0 and
            // its view is deactivated.
            Assert.Equal(0, Combat.GetPlayerHand()[1].usesRemaining);
            Assert.False(cinder.gameObject.activeSelf);
        }

        [Fact]
        public void ACardViewThatStartsInactive_IsReadyForClicksOnceActivatedForCombat()
        {
            // The card view is built on an object that starts inactive and outside any fight. The
            // test checks that ActivateForCombat alone enables the component and makes the body
            // kinematic so clicks reach it.
            var go = new GameObject("Inactive Card");
            go.SetActive(false);
            go.AddComponent<BoxCollider>();
            var body = go.AddComponent<Rigidbody>();
            var view = go.AddComponent<CombatCardView>();

            view.ActivateForCombat(new CardRuntime(ScriptableObject.CreateInstance<SpellCardData>()));

            Assert.True(view.enabled);
            Assert.True(body.isKinematic);
        }

        [Fact]
        public void NoCardIsPlayedOnTheEnemysTurn()
        {
            StartFight();
            CombatCardView ash = CardView("Ash Whisper");

            // No wait follows End Turn, so the click lands while the enemy holds the turn, and no
            // card_played event may appear.
            Play("ui End Turn");
            ClickOn(ash);

            Assert.DoesNotContain("card_played", Combat.LastBattleReport.events);
        }
    }

    /// <summary>
    /// Which seated visitors lend their battle buffs, and for how long.
    /// </summary>
    public class CultistBuffTests : CombatHallTest
    {
        /// <summary>
        /// Reuses the existing progress manager or spawns one. With cultistPointsRequired set to 1,
        /// the single point added when cultist is true is enough to turn the visitor into a
        /// cultist.
        /// </summary>
        private static VisitorData Visitor(string id, bool cultist, params CultistBattleBuffData[] buffs)
        {
            var progress = VisitorProgressManager.Instance != null ? VisitorProgressManager.Instance : Spawn<VisitorProgressManager>("Visitor progress");
            VisitorData data = ScriptableObject.CreateInstance<VisitorData>();
            data.visitorId = id;
            data.displayName = id;
            data.cultistPointsRequired = 1;
            data.cultistBattleBuffs = new List<CultistBattleBuffData>(buffs);
            if (cultist)
                progress.AddCultistPoints(data, 1);
            return data;
        }

        private static void Place(VisitorData data, VisitorActor.ActorState state)
        {
            var actor = Spawn<VisitorActor>(data.displayName);
            actor.data = data;
            actor.state = state;
        }

        /// <summary>
        /// The defaults of flat 1 and multiplier 1 let each buff set only the value its type reads.
        /// </summary>
        private static CultistBattleBuffData Buff(CultistBattleBuffType type, int flat = 1, float multiplier = 1f) =>
            new CultistBattleBuffData { buffType = type, flatValue = flat, multiplierValue = multiplier };

        /// <summary>
        /// Neither a seated non-cultist nor a cultist who is only accepted may lend the +2 mana.
        /// The cap stays at its base of 3 and no timed effect is listed.
        /// </summary>
        [Theory]
        [InlineData(false, VisitorActor.ActorState.Seated)]
        [InlineData(true, VisitorActor.ActorState.Accepted)]
        public void OnlySeatedCultistsLendBuffs(bool cultist, VisitorActor.ActorState state)
        {
            Place(Visitor("lender", cultist, Buff(CultistBattleBuffType.BonusMana, 2)), state);

            StartFight();

            Assert.Equal(3, Combat.GetCombatManaCap());
            Assert.Empty(Combat.PlayerTimedEffects);
        }

        /// <summary>
        /// Two seated cultists each lend x1.5 card damage and x2 dagger damage, and the two
        /// multiply. Card damage becomes x2.25, so 4 turns into 9. Dagger damage becomes x4, so 1
        /// turns into 4. Each product shows once as a timed effect.
        /// </summary>
        [Fact]
        public void MultipliersCompound_AndTheBuffsShowAsTimedEffects()
        {
            Place(Visitor("first", true, Buff(CultistBattleBuffType.SpellDamageMultiplier, multiplier: 1.5f), Buff(CultistBattleBuffType.DaggerDamageMultiplier, multiplier: 2f)), VisitorActor.ActorState.Seated);
            Place(Visitor("second", true, Buff(CultistBattleBuffType.SpellDamageMultiplier, multiplier: 1.5f), Buff(CultistBattleBuffType.DaggerDamageMultiplier, multiplier: 2f)), VisitorActor.ActorState.Seated);

            StartFight();

            Assert.Equal(9, Combat.ModifySpellDamage(4));
            Assert.Equal(4, Combat.ModifyDaggerDamage(1));
            Assert.Equal(new[] { "x2.25 Card Damage", "x4 Dagger Damage" }, Combat.PlayerTimedEffects.Select(e => e.displayName));
            Play("aim Ritual Dagger", "click");
            Assert.Equal(2, Enemy.health);
        }

        [Fact]
        public void TheHealthBuffEndsWithTheFight()
        {
            // A seated cultist's +3 max health raises 10 to 13 for the fight.
            Place(Visitor("healer", true, Buff(CultistBattleBuffType.BonusMaxHealth, 3)), VisitorActor.ActorState.Seated);
            StartFight();
            Assert.Equal(13, Stats.maxHealth);

            // With health at 1 the enemy's claw is fatal, so the fight ends in defeat within the
            // wait. The max health must then be back at 10 and the timed effects gone.
            Stats.health = 1;
            EnemyOnlyDoes(EnemyActionType.Attack);
            Play("ui End Turn", "wait 3");

            Assert.False(Combat.IsInCombat());
            Assert.Equal(10, Stats.maxHealth);
            Assert.Empty(Combat.PlayerTimedEffects);
        }
    }

    /// <summary>
    /// How a lost fight ends.
    /// </summary>
    public class CombatDefeatTests : CombatHallTest
    {
        [Fact]
        public void Defeat_HandsOverALoss_ClearsTheFightAndBringsTheRoomBack()
        {
            // The lamp is found before the fight so its intensity can be checked once the room is
            // restored.
            Light roomLamp = Find("Room Lights").GetComponentInChildren<Light>();
            StartFight();
            EnemyUnit enemy = Enemy;
            Stats.health = 2;
            EnemyOnlyDoes(EnemyActionType.Attack);

            Play("ui End Turn", "wait 0.8");
            Assert.True(Sounding("Defeat"));
            bool handedOver = false;
            // The handover is latched across 180 stepped frames because it may be true for only
            // part of the teardown.
            for (int frame = 0; frame < 180; frame++)
            {
                PlayerLoop.Step();
                handedOver |= HandedOverToRewards();
            }

            Assert.True(handedOver);
            Assert.False(Combat.LastBattleReport.playerWon);
            // The enemy is compared with == so that Unity's destroyed-object equality counts it as
            // gone.
            Assert.True(enemy == null);
            Assert.DoesNotContain(Object.FindObjectsByType<DraggableObject>(FindObjectsSortMode.None), d => d.name == "Wretch Fang(Clone)");
            Assert.Empty(Object.FindObjectsByType<CombatCardView>(FindObjectsSortMode.None));
            Assert.Null(Find("Combat UI"));
            Assert.True(Find("World End Turn").transform.position.y < 0f);
            Assert.IsNotType<PlayerCombatState>(The<PlayerStateMachine>().CurrentState);
            Assert.InRange(roomLamp.intensity, 1.15f, 1.2f);
            Assert.Equal(Color.cyan, Find("Summon Circle").GetComponent<MagicGlowController>().TargetColor);
        }
    }
}
