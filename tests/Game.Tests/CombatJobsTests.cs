/*
 * Drives the hall's pedestal, ritual stand, combat intro and fight through Play command strings,
 * and reads the outcome from the combat singletons, scene objects, logs and the "screen" dump.
 * CombatHallTest holds the shared moves: turn to face back, carry shelf card i onto the pedestal,
 * turn to the stand. StartFight chains them, holds E and waits into the first turn. Further
 * helpers read state: crystals filled in a bar's row, trait tokens near a row, whether a named
 * clip is sounding, and whether the end of a fight reached the rewards. CombatJobsTests runs each
 * test from all or part of that sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The hall's cards, ritual and fight, driven with the Player's commands. Facing back (-z) from the
    /// start: the pedestal 2 m ahead, the shelf's cards 30°, 40°, 50° and 60° to the left, the ritual stand
    /// 45° to the right; the fight is seen from the battle camera behind the player's combat point.
    /// </summary>
    public abstract class CombatHallTest : HallTest
    {
        /// <summary>
        /// Look units are 10 per degree (card 0, 30° to the left, is at -300 below), so 1800 is a
        /// half turn from the start to face back.
        /// </summary>
        protected static void FaceBack() => Play("look 1800 0", "wait 0.2");

        /// <summary>
        /// From facing back: carries the shelf's card i onto the pedestal and faces back again.
        /// </summary>
        protected static void LayShelfCard(int i)
        {
            // Card i lies 30 + 10·i degrees to the left, so px is 300 for card 0 and 600 for card
            // 3. The card is grabbed at the shelf, carried back through the same angle to the
            // pedestal ahead, held 0.6 s, released, and given 0.5 s to settle.
            int px = 300 + 100 * i;
            Play($"look {-px} 0", "mousedown", $"look {px} 0", "wait 0.6", "mouseup", "wait 0.5");
        }

        /// <summary>
        /// 450 units is the stand's 45° to the right.
        /// </summary>
        protected static void FaceStandFromBack() => Play("look 450 0", "wait 0.1");

        /// <summary>
        /// Lays the shelf's first cards, holds E at the stand, and waits through the intro to the
        /// first turn.
        /// </summary>
        protected static void StartFight(int cards = 3)
        {
            FaceBack();
            for (int i = 0; i < cards; i++)
                LayShelfCard(i);
            FaceStandFromBack();
            // The ritual completes after about 1.5 s of holding (see the ritual test), so 2 s is
            // enough. The 7 s wait covers the fade and the intro up to the player's first turn.
            Play("key e 2", "wait 7");
        }

        protected static CombatManager Combat => CombatManager.Instance;
        protected static EnemyUnit Enemy => CombatManager.Instance.GetCurrentEnemy();
        protected static PlayerStats Stats => PlayerStats.Instance;

        /// <summary>
        /// First throws if no card view has that title.
        /// </summary>
        protected static CombatCardView CardView(string title) =>
            Object.FindObjectsByType<CombatCardView>(FindObjectsSortMode.None).First(v => v.titleText.text == title);

        /// <summary>
        /// Points at the object's collider, as aim does, and clicks.
        /// </summary>
        protected static void ClickOn(Component target)
        {
            // The target's collider centre is projected to screen pixels for the pointer command.
            Vector3 p = Camera.main.WorldToScreenPoint(target.GetComponent<Collider>().bounds.center);
            // Invariant formatting keeps '.' as the decimal separator, so the command parses
            // whatever the machine's culture.
            Play(FormattableString.Invariant($"pointer {p.x} {p.y}"), "click");
        }

        /// <summary>
        /// Leaves the enemy only its actions of that kind.
        /// </summary>
        protected static void EnemyOnlyDoes(EnemyActionType type) =>
            Enemy.actions = Enemy.actions.Where(a => a.actionType == type).ToList();

        /// <summary>
        /// A clip counts as sounding only while some AudioSource is playing it; it is matched by
        /// name.
        /// </summary>
        protected static bool Sounding(string clip) =>
            Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);

        /// <summary>
        /// The crystals laid out in the bar's row: how many show, and how many of them are filled.
        /// </summary>
        protected static (int shown, int filled) Crystals(DiegeticCrystalBar bar)
        {
            Vector3 at = bar.transform.position;
            // A unit counts toward the bar when it is out of the reserve and within 0.08 in y, 1
            // in x and 0.3 in z of the bar. This separates one bar's row from the next. A full 10
            // health bar reads (10, 10).
            var units = Object.FindObjectsByType<DiegeticCrystalUnit>(FindObjectsSortMode.None)
                .Where(u => !u.IsAvailableInReserve
                            && Mathf.Abs(u.transform.position.y - at.y) < 0.08f
                            && Mathf.Abs(u.transform.position.x - at.x) < 1f
                            && Mathf.Abs(u.transform.position.z - at.z) < 0.3f)
                .ToList();
            return (units.Count, units.Count(u => u.IsFilled));
        }

        /// <summary>
        /// A token belongs to the row when it is within 1 m of the row's position.
        /// </summary>
        protected static List<DiegeticTraitTokenView> Tokens(DiegeticTraitRow row) =>
            Object.FindObjectsByType<DiegeticTraitTokenView>(FindObjectsSortMode.None)
                .Where(t => Vector3.Distance(t.transform.position, row.transform.position) < 1f)
                .ToList();

        /// <summary>
        /// The end of the fight reached the rewards: DayCycleManager's sequence, or RewardSystem's
        /// warning when the hall has none.
        /// </summary>
        protected bool HandedOverToRewards() =>
            DayCycleManager.Instance != null
                ? DayCycleManager.Instance.currentState != GameFlowState.FreeRoam
                : Logged("[RewardSystem] DayCycleManager not found");
    }

    public class CombatJobsTests : CombatHallTest
    {
        [Fact]
        public void CarriedCards_AreLaidOnThePedestal_UpToItsActiveSlots()
        {
            var shelf = new[] { "Ember Burst", "Cinder Rite", "Ash Whisper", "Great Pyre" };
            var pedestal = The<SpellPedestal>();
            Assert.Equal(3, pedestal.maxSlots);

            FaceBack();
            for (int i = 0; i < 4; i++)
                LayShelfCard(i);

            Assert.Equal(shelf.Take(3), pedestal.GetPreparedCards().Select(c => c.displayName));
            Assert.True(Logged("[SpellPedestal] No free slot for Great Pyre."));
            Assert.All(shelf, name => Assert.Equal(name == "Great Pyre", Find("Card " + name).GetComponent<Rigidbody>().useGravity));
        }

        [Fact]
        public void HoldingInteractAtTheStand_FillsTheRitualThenFadesOutAndStartsTheFightWithThePedestalCards()
        {
            FaceBack();
            LayShelfCard(0);
            LayShelfCard(1);
            FaceStandFromBack();
            var stand = The<RitualStand>();

            // "down e" presses without releasing. After 0.75 s the fill is near 0.5, which puts a
            // full hold at about 1.5 s.
            Play("down e", "wait 0.75");
            Assert.InRange(stand.progressFillImage.fillAmount, 0.45f, 0.55f);
            Assert.Equal(1f, stand.progressCanvasGroup.alpha);

            // At 1.55 s the hold is complete: the progress UI is hidden and the fader is mid-fade,
            // while combat has not begun.
            Play("wait 0.8");
            Assert.True(Logged("[RitualStand] Ritual hold complete."));
            Assert.Equal(0f, stand.progressCanvasGroup.alpha);
            Assert.InRange(ScreenFader.Instance.canvasGroup.alpha, 0.05f, 0.9f);
            Assert.False(Combat.IsInCombat());

            // After another 0.5 s the fight is on, and the hand holds the two laid cards in
            // pedestal order.
            Play("wait 0.5");
            Assert.True(Combat.IsInCombat());
            Assert.Equal(new[] { "Ember Burst", "Cinder Rite" }, Combat.GetPlayerHand().Select(c => c.cardData.displayName));
            Assert.True(Logged("[RitualManager] Ritual performed: Hollow Wretch with 2 cards."));
        }

        [Fact]
        public void TheIntroShowsTheArenaTheBarrierAndTheEnemysName_ThenTheFightHasTheCursorFree()
        {
            FaceBack();
            LayShelfCard(0);
            FaceStandFromBack();
            // A 2 s hold starts the intro. During it the cursor is locked and hidden, and the
            // enemy stays inactive.
            Play("key e 2");
            var player = The<PlayerStateMachine>();
            Assert.IsType<PlayerCombatIntroState>(player.CurrentState);
            Assert.Contains("cursor: Locked visible=False", Play("screen"));
            GameObject enemy = Enemy.gameObject;
            GameObject barrier = Find("Combat Arena").transform.Find("Ritual Barrier").gameObject;
            Assert.False(enemy.activeSelf);

            var shotEnds = new[] { Find("Intro Shot 1 To").transform.position, Find("Intro Shot 2 To").transform.position };
            var reached = new bool[2];
            bool barrierShown = false, bannerShown = false, enemyShownWithBanner = false;
            // Over 420 frames this records whether the camera came within 1 cm of each shot's end
            // and whether the barrier was ever active. Every 10th frame it reads the screen for
            // the banner. enemyShownWithBanner keeps the enemy's state from the last sample that
            // showed the banner.
            for (int frame = 0; frame < 420; frame++)
            {
                PlayerLoop.Step();
                for (int i = 0; i < 2; i++)
                    reached[i] |= Vector3.Distance(Camera.main.transform.position, shotEnds[i]) < 0.01f;
                barrierShown |= barrier.activeSelf;
                if (frame % 10 == 0 && Play("screen").Contains("text Enemy Name: HOLLOW WRETCH"))
                {
                    bannerShown = true;
                    enemyShownWithBanner = enemy.activeSelf;
                }
            }

            // After the intro both shot ends were reached and the barrier is hidden again. The
            // player is in the combat state with a free cursor and the camera at the battle
            // position. The fader is clear, and it is the player's turn.
            Assert.Equal(new[] { true, true }, reached);
            Assert.True(barrierShown);
            Assert.True(bannerShown);
            Assert.True(enemyShownWithBanner);
            Assert.False(barrier.activeSelf);
            Assert.IsType<PlayerCombatState>(player.CurrentState);
            string screen = Play("screen");
            Assert.Contains("cursor: None visible=True", screen);
            Assert.Contains("camera: pos (0.00, 1.75, -12.40)", screen);
            Assert.Equal(0f, ScreenFader.Instance.canvasGroup.alpha);
            Assert.True(Combat.IsPlayerTurn());
        }

        [Fact]
        public void ClickingACard_SpendsManaAndAUseAndBurnsTheEnemy_AnUnplayableOneShakesAndSpendsNothing()
        {
            // Ember Burst is the first hand card. One click spends all mana (the log shows 2
            // spent), leaves 1 use, and puts a 2-turn Burn on the enemy.
            StartFight();

            Play("aim Combat Card(Clone)", "click");
            CardRuntime ember = Combat.GetPlayerHand()[0];
            Assert.Equal("Ember Burst", ember.cardData.displayName);
            Assert.Equal(1, ember.usesRemaining);
            Assert.Equal(0, Combat.GetCurrentMana());
            var burn = Assert.Single(Enemy.ActiveEffects);
            Assert.Equal(StatusEffectType.Burn, burn.Effect.type);
            Assert.Equal(2, burn.RemainingTurns);
            Assert.True(Logged("[BurnForSpentManaCardEffect] Applied Burn for 2 turns (spent mana: 2)"));

            // With no mana left, pressing the card again must only shake it: the largest x offset
            // over 12 frames lies between 0.03 and 0.05. Uses, mana and effects stay unchanged.
            Play("wait 0.5");
            Transform card = CardView("Ember Burst").transform;
            float restX = card.localPosition.x;
            float shake = 0f;
            Play("aim Combat Card(Clone)", "mousedown");
            for (int frame = 0; frame < 12; frame++)
            {
                PlayerLoop.Step();
                shake = Mathf.Max(shake, Mathf.Abs(card.localPosition.x - restX));
            }
            Play("mouseup");

            Assert.InRange(shake, 0.03f, 0.05f);
            Assert.Equal(1, ember.usesRemaining);
            Assert.Equal(0, Combat.GetCurrentMana());
            Assert.Single(Enemy.ActiveEffects);
        }

        /// <summary>
        /// The same stab is reached by aiming at either dagger or by the UI button. Each turn
        /// allows one dagger use, so the second stab does nothing. After an attack-only enemy turn
        /// the use is back, and health drops again, 6 → 5 → 4.
        /// </summary>
        [Theory]
        [InlineData("aim Ritual Dagger", "click")]
        [InlineData("aim World Dagger", "click")]
        [InlineData("ui Stab", "wait 0.02")]
        public void Stabbing_HurtsTheEnemy_OnlyAsOftenAsTheTurnsDaggerUses(string point, string press)
        {
            StartFight();

            Play(point, press);
            Assert.Equal(5, Enemy.health);
            Assert.Equal(0, Combat.GetCurrentDaggerUses());

            Play(point, press);
            Assert.Equal(5, Enemy.health);

            EnemyOnlyDoes(EnemyActionType.Attack);
            Play("ui End Turn", "wait 2");
            Assert.Equal(1, Combat.GetCurrentDaggerUses());
            Play(point, press);
            Assert.Equal(4, Enemy.health);
        }

        [Fact]
        public void EndingTheTurn_TheEnemyActsItsBurnTicksAndTheNextTurnGetsItsMana()
        {
            // The card's burn is on, with no stab, when the turn ends on the world button. Control
            // stays with the enemy for up to 2 s.
            StartFight();
            Play("aim Combat Card(Clone)", "click");
            Assert.Equal(0, Combat.GetCurrentMana());

            Play("aim World End Turn", "click");
            Assert.False(Combat.IsPlayerTurn());
            Play("wait 2");

            // After the enemy turn health is 4 and the burn has 1 turn left. Mana is back to 3,
            // the dagger use to 1, and the report counts 2 turns.
            Assert.Contains(Combat.LastBattleReport.events, e => e.StartsWith("enemy_action:"));
            Assert.Equal(4, Enemy.health);
            Assert.Equal(1, Assert.Single(Enemy.ActiveEffects).RemainingTurns);
            Assert.True(Combat.IsPlayerTurn());
            Assert.Equal(3, Combat.GetCurrentMana());
            Assert.Equal(1, Combat.GetCurrentDaggerUses());
            Assert.Equal(2, Combat.LastBattleReport.turnsTaken);
        }

        [Fact]
        public void TheWorldDisplayAndTheHudFollowTheFight_TokensAndButtonsShowTooltips()
        {
            // The 1 s wait lets the world display lay out its crystals before they are counted.
            StartFight();
            var ui = The<DiegeticCombatUIRoot>();
            Play("wait 1");

            // At the start: player health 10, mana 3, no armor, one dagger use, enemy health 6,
            // and two trait tokens.
            Assert.Equal((10, 10), Crystals(ui.playerHealthBar));
            Assert.Equal((3, 3), Crystals(ui.playerManaBar));
            Assert.Equal((0, 0), Crystals(ui.playerArmorBar));
            Assert.Equal((1, 1), Crystals(ui.playerDaggerBar));
            Assert.Equal((6, 6), Crystals(ui.enemyHealthBar));
            Assert.Equal(2, Tokens(ui.enemyTraitsRow).Count);

            // After the card and a stab, the mana and dagger rows still show every crystal but
            // none filled. The enemy has lost 1 health, and a third token appears along with the
            // Burn shown in the HUD.
            Play("aim Combat Card(Clone)", "click", "aim Ritual Dagger", "click", "wait 1");
            Assert.Equal((3, 0), Crystals(ui.playerManaBar));
            Assert.Equal((1, 0), Crystals(ui.playerDaggerBar));
            Assert.Equal((6, 5), Crystals(ui.enemyHealthBar));
            Assert.Equal(3, Tokens(ui.enemyTraitsRow).Count);

            string hud = Play("screen");
            Assert.Contains("text Mana Text: Mana 0/3", hud);
            Assert.Contains("text Dagger Uses Text: Dagger 0/1", hud);
            Assert.Contains("text Player HP Text: Player HP: 10/10", hud);
            Assert.Contains("text Enemy HP Text: Hollow Wretch HP: 5/6", hud);
            Assert.Contains("text Trait Name: Fire", hud);
            Assert.Contains("text Trait Name: Cold", hud);
            Assert.Contains("text Effect Value: Burn 1 (2)", hud);

            // Aiming at the world End Turn button shows its tooltip. Clicking a trait token shows
            // that token's title and description. Moving the pointer to that spot leaves no
            // tooltip.
            string overButton = Play("aim World End Turn", "screen");
            Assert.Contains("text Tooltip Title: End Turn", overButton);
            ClickOn(Tokens(ui.enemyTraitsRow).First(t => t.GetTooltipTitle() == "Fire Weakness"));
            string overToken = Play("screen");
            Assert.Contains("text Tooltip Title: Fire Weakness", overToken);
            Assert.Contains("text Tooltip Description: Takes increased fire damage.", overToken);
            Assert.DoesNotContain("Tooltip Title", Play("pointer 960 1075", "screen"));
        }

        [Fact]
        public void LightsGlowsAndSoundsFollowTheFight()
        {
            // The room lamp is taken before the fight, and the arena lamp and summon circle once
            // it runs.
            Light roomLamp = Find("Room Lights").GetComponentInChildren<Light>();
            StartFight();
            var circle = Find("Summon Circle").GetComponent<MagicGlowController>();
            Light arenaLamp = Find("Arena Lights").GetComponentInChildren<Light>();

            // During the fight the room lamp dims to 0.40–0.46 and the arena lamp reaches
            // 1.45–1.55. Battle music plays, and the circle targets a pale blue.
            Assert.InRange(roomLamp.intensity, 0.40f, 0.46f);
            Assert.InRange(arenaLamp.intensity, 1.45f, 1.55f);
            Assert.True(Sounding("Battle Music"));
            Assert.Equal(new Color(0.55f, 0.85f, 1f), circle.TargetColor);

            Transform arenaPivot = arenaLamp.transform.parent;
            ClickOn(CardView("Cinder Rite"));
            // For 12 frames after Cinder Rite is played, the arena lamp's pivot swings at most
            // 0.5°–1.6° from rest, and the circle turns violet at intensity 2.5.
            float swing = 0f;
            for (int frame = 0; frame < 12; frame++)
            {
                PlayerLoop.Step();
                swing = Mathf.Max(swing, Quaternion.Angle(Quaternion.identity, arenaPivot.localRotation));
            }
            Assert.Equal(2.5f, circle.CurrentIntensity, 2);
            Assert.Equal(new Color(0.70f, 0.58f, 1f), circle.CurrentColor);
            Assert.InRange(swing, 0.5f, 1.6f);

            Play("aim Ritual Dagger", "click");
            Assert.True(Sounding("Enemy Hit"));

            // An attack-only enemy turn makes the player-damaged sound certain within 0.5 s.
            EnemyOnlyDoes(EnemyActionType.Attack);
            Play("ui End Turn", "wait 0.5");
            Assert.True(Sounding("Player Damaged"));
        }

        [Fact]
        public void SeatedCultists_GiveTheirBattleBuffs()
        {
            // An existing progress manager is reused, otherwise one is spawned.
            var progress = VisitorProgressManager.Instance != null ? VisitorProgressManager.Instance : Spawn<VisitorProgressManager>("Visitor progress");
            VisitorData cultist = ScriptableObject.CreateInstance<VisitorData>();
            cultist.visitorId = "ash_widow";
            cultist.displayName = "Ash Widow";
            cultist.cultistPointsRequired = 1;
            cultist.cultistBattleBuffs = new List<CultistBattleBuffData>
            {
                new CultistBattleBuffData { buffType = CultistBattleBuffType.BonusMana, flatValue = 1 },
                new CultistBattleBuffData { buffType = CultistBattleBuffType.BonusMaxHealth, flatValue = 2 },
                new CultistBattleBuffData { buffType = CultistBattleBuffType.DaggerDamageFlat, flatValue = 1 }
            };
            // One point meets the one required, and the actor is seated, so the cultist's buffs
            // should apply at the fight's start.
            progress.AddCultistPoints(cultist, 1);
            var actor = Spawn<VisitorActor>("Ash Widow");
            actor.data = cultist;
            actor.state = VisitorActor.ActorState.Seated;

            StartFight();

            Assert.True(Logged("[CombatManager] Applying cultist buffs from 'Ash Widow'"));
            // The buffs add to the base values: mana cap 3 + 1 = 4, health 10 + 2 = 12, and the
            // dagger 1 + 1, so one stab takes the enemy from 6 to 4.
            Assert.Equal(4, Combat.GetCombatManaCap());
            Assert.Equal(4, Combat.GetCurrentMana());
            Assert.Equal((12, 12), (Stats.health, Stats.maxHealth));
            Play("aim Ritual Dagger", "click");
            Assert.Equal(4, Enemy.health);
            Assert.Contains("text Mana Text: Mana 4/4", Play("screen"));
        }

        [Fact]
        public void KillingTheEnemy_PlaysItsDeathDropsItsFangsAndHandsOverToTheRewards()
        {
            StartFight();
            // Round one: card and stab, then the burn tick leaves the enemy at 3. Round two
            // repeats it, since the card still has one use and mana is refilled to 3.
            EnemyOnlyDoes(EnemyActionType.Attack);
            Play("aim Combat Card(Clone)", "click", "aim Ritual Dagger", "click", "ui End Turn", "wait 2");
            Assert.Equal(3, Enemy.health);
            Play("aim Combat Card(Clone)", "click", "aim Ritual Dagger", "click", "ui End Turn");
            EnemyUnit enemy = Enemy;

            bool shrunk = false, victory = false;
            // Steps up to 400 frames until DayCycleManager leaves FreeRoam, or RewardSystem logs
            // its warning when the hall has no DayCycleManager. It watches for the enemy shrinking
            // to zero scale, checked with Vector3's approximate == (squared difference under about
            // 1e-10), and for the victory sound.
            for (int frame = 0; frame < 400 && !HandedOverToRewards(); frame++)
            {
                PlayerLoop.Step();
                shrunk |= enemy != null && enemy.transform.localScale == Vector3.zero;
                victory |= Sounding("Victory");
            }

            Assert.True(HandedOverToRewards());
            Assert.True(shrunk);
            Assert.True(victory);
            Assert.True(Combat.LastBattleReport.playerWon);
            var fangs = Object.FindObjectsByType<DraggableObject>(FindObjectsSortMode.None).Where(d => d.name == "Wretch Fang(Clone)").ToList();
            Assert.Equal(2, fangs.Count);
            // Fangs are compared on the ground plane, with y dropped, and must lie within 0.5 of
            // (0, -8.8).
            Assert.All(fangs, f => Assert.True(Vector3.Distance(new Vector3(f.transform.position.x, 0f, f.transform.position.z), new Vector3(0f, 0f, -8.8f)) < 0.5f));
            Play("wait 1");
            // After one more second the enemy compares equal to null, as Unity reports a destroyed
            // object, and combat and the player's combat state are over.
            Assert.True(enemy == null);
            Assert.False(Combat.IsInCombat());
            Assert.IsNotType<PlayerCombatState>(The<PlayerStateMachine>().CurrentState);
        }
    }
}
