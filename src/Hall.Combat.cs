/*
 * Builds the combat side of the hall: services, arena, lights, the enemy, both combat displays,
 * the hand, the pedestal with its starting cards, and the ritual. BuildCombat fixes the order.
 * Later builders look up the arena's named children with arena.Find, and the ritual reads the
 * pedestal and enemy prefab that earlier steps store in static fields. The shared placeholder
 * material must exist before any Shape call. Private component fields are filled through
 * SceneFile.Set by their names as strings, so renaming such a field on a component means changing
 * the matching string here.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cards, the ritual and combat: the spell pedestal with the starting cards on a shelf beside it, the
/// ritual stand, the enemy prefab, the arena behind the start with its camera points, intro shots,
/// lights and glows, the combat hand, the in-world combat display, the legacy combat HUD, and the
/// managers that run the fight and hand it over to the rewards.
/// </summary>
public static partial class Hall
{
    /// <summary>
    /// The pedestal whose laid cards are the deck (the fixer's card slot upgrades act on it).
    /// </summary>
    private static SpellPedestal spellPedestal;
    /// <summary>
    /// A world spell card as carried around the hall (the card vendor's cards are made from it).
    /// </summary>
    private static CardItem cardItemPrefab;
    /// <summary>
    /// The spell card assets of the starting cards.
    /// </summary>
    private static readonly List<SpellCardData> spellCards = new List<SpellCardData>();
    /// <summary>
    /// The enemy the ritual summons.
    /// </summary>
    private static GameObject enemyPrefab;

    /// <summary>
    /// The scene crystal reserve lends the player's health bar its crystals under this id.
    /// </summary>
    private const string PlayerHpReserveId = "player_hp";

    /// <summary>
    /// The one material given to every Shape and to the pedestal rune; BuildCombat creates it
    /// before any of them is built.
    /// </summary>
    private static Material placeholderMaterial;

    static partial void BuildCombat()
    {
        // The list is static and outlives a build, so clearing it keeps a second build from adding
        // the four starting cards again.
        spellCards.Clear();
        placeholderMaterial = new Material(Shader.Find("Standard")) { name = "Placeholder" };

        // The order below matters. BuildArena must precede the vfx, intro and manager builders,
        // which find its named points. The banner must exist before the intro director.
        // BuildCombatManager and BuildPedestalAndCards fill enemyPrefab and spellPedestal, which
        // BuildRitual reads last.
        BuildCombatServices();
        Transform arena = BuildArena();
        CombatIntroNameBanner banner = BuildIntroBanner();
        CombatVfxDirector vfx = BuildCombatVfx(arena);
        CombatIntroDirector intro = BuildIntroDirector(arena, banner);
        BuildCombatManager(arena, vfx, intro);
        BuildLegacyCombatHud();
        BuildWorldCombatDisplay();
        BuildCombatHand();
        BuildPedestalAndCards();
        BuildRitual();
    }

    // ---------------- services ----------------

    private static void BuildCombatServices()
    {
        // The player starts at full health, 10 of 10.
        PlayerStats stats = Root("Player Stats").AddComponent<PlayerStats>();
        stats.maxHealth = 10;
        stats.health = 10;

        Root("Reward System").AddComponent<RewardSystem>();

        GameObject canvas = Canvas("Screen Fader");
        // Sorting order 100 draws the fader above canvases with a lower order, so a full fade
        // covers them.
        canvas.GetComponent<Canvas>().sortingOrder = 100;
        GameObject panel = Panel(canvas.transform, "Fade Panel");
        panel.AddComponent<Image>().color = Color.black;
        // The ScreenFader sits on the canvas, while the CanvasGroup it drives sits on the black
        // panel.
        canvas.AddComponent<ScreenFader>().canvasGroup = panel.AddComponent<CanvasGroup>();
    }

    // ---------------- the arena and its points ----------------

    /// <summary>
    /// The arena lies behind the start: the player fights from (0,0,-12) facing +z, the enemy stands at
    /// (0,0,-8) facing the player.
    /// </summary>
    private static Transform BuildArena()
    {
        Transform arena = Root("Combat Arena").transform;

        // The player stands 4 m from the enemy's spawn point and faces it along +z.
        Point(arena, "Player Combat Point", new Vector3(0f, 0f, -12f), Vector3.forward);
        Point(arena, "Enemy Spawn Point", new Vector3(0f, 0f, -8f), Vector3.back);
        // The battle camera sits 0.4 m behind and 1.75 m above the player's point, aimed at (0, 1,
        // -8), roughly chest height over the enemy.
        LookPoint(arena, "Battle Camera Point", new Vector3(0f, 1.75f, -12.4f), new Vector3(0f, 1f, -8f));
        LookPoint(arena, "Loot Reveal Camera Point", new Vector3(1.5f, 2.2f, -10.5f), new Vector3(0f, 0.3f, -8f));
        LookPoint(arena, "Loot Reveal Close Camera Point", new Vector3(0.6f, 1.2f, -9.2f), new Vector3(0f, 0.2f, -8f));

        // Each intro shot is a From/To pair of camera poses, all aimed at (0, 1, -8) like the
        // battle camera.
        LookPoint(arena, "Intro Shot 1 From", new Vector3(3.5f, 2.6f, -4.5f), new Vector3(0f, 1f, -8f));
        LookPoint(arena, "Intro Shot 1 To", new Vector3(2f, 2f, -6f), new Vector3(0f, 1f, -8f));
        LookPoint(arena, "Intro Shot 2 From", new Vector3(-3f, 1.2f, -5f), new Vector3(0f, 1f, -8f));
        LookPoint(arena, "Intro Shot 2 To", new Vector3(-1.6f, 1.5f, -6.2f), new Vector3(0f, 1f, -8f));

        // The circle lies under the enemy's spawn point, 2.4 m across and 0.02 m thick, raised
        // 0.01 m so its base sits on the floor.
        Shape(arena, "Summon Circle", new Vector3(0f, 0.01f, -8f), new Vector3(2.4f, 0.02f, 2.4f));
        return arena;
    }

    /// <summary>
    /// A point of the arena (which stands at the origin) looking at a place.
    /// </summary>
    private static Transform LookPoint(Transform arena, string name, Vector3 position, Vector3 lookAt)
    {
        // The look direction is the target minus the position. For the battle camera, (0, 1, -8) -
        // (0, 1.75, -12.4) = (0, -0.75, 4.4): mostly forward and slightly down.
        return Point(arena, name, position, lookAt - position);
    }

    /// <summary>
    /// A blank placeholder shape for what the fight lights up or tints: an object with a renderer
    /// and no collider.
    /// </summary>
    private static GameObject Shape(Transform parent, string name, Vector3 localPosition, Vector3 localScale)
    {
        // Shape builds on Point and adds only scale and a renderer with the shared material.
        GameObject go = Point(parent, name, localPosition).gameObject;
        go.transform.localScale = localScale;
        go.AddComponent<MeshRenderer>().sharedMaterial = placeholderMaterial;
        return go;
    }

    // ---------------- the intro ----------------

    /// <summary>
    /// The name banner starts hidden: its own Awake clears it, and the director's Awake deactivates
    /// it until the intro shows it.
    /// </summary>
    private static CombatIntroNameBanner BuildIntroBanner()
    {
        GameObject canvas = Canvas("Combat Intro Banner");
        GameObject bannerGo = Panel(canvas.transform, "Name Banner");
        CanvasGroup group = bannerGo.AddComponent<CanvasGroup>();
        GameObject visual = Panel(bannerGo.transform, "Banner Visual");
        // The name text starts empty.
        TextMeshProUGUI nameText = Text(visual.transform, "Enemy Name", "");

        CombatIntroNameBanner banner = bannerGo.AddComponent<CombatIntroNameBanner>();
        SceneFile.Set(banner, "canvasGroup", group);
        // The banner's visual root is a child panel inside the panel that holds the CanvasGroup.
        SceneFile.Set(banner, "visualRoot", (RectTransform)visual.transform);
        SceneFile.Set(banner, "nameText", nameText);
        return banner;
    }

    private static CombatIntroDirector BuildIntroDirector(Transform arena, CombatIntroNameBanner banner)
    {
        // The barrier stands on the enemy's spawn point. Its visual is 2.4 m tall and centred 1.2
        // m up, so it reaches from the floor to 2.4 m.
        Transform barrier = Point(arena, "Ritual Barrier", new Vector3(0f, 0f, -8f));
        GameObject barrierVisual = Shape(barrier, "Barrier Visual", new Vector3(0f, 1.2f, 0f), new Vector3(3f, 2.4f, 3f));

        CombatIntroDirector director = Root("Combat Intro Director").AddComponent<CombatIntroDirector>();
        // Both shots travel 1.2 s and hold 0.15 s and look at the enemy's spawn point. Only the
        // second raises the barrier, at normalized time 0.6 of that shot.
        SceneFile.Set(director, "shots", new List<CombatIntroShot>
        {
            new CombatIntroShot
            {
                shotName = "Approach",
                fromPoint = arena.Find("Intro Shot 1 From"),
                toPoint = arena.Find("Intro Shot 1 To"),
                lookAtPoint = arena.Find("Enemy Spawn Point"),
                travelDuration = 1.2f,
                holdDuration = 0.15f
            },
            new CombatIntroShot
            {
                shotName = "Circle",
                fromPoint = arena.Find("Intro Shot 2 From"),
                toPoint = arena.Find("Intro Shot 2 To"),
                lookAtPoint = arena.Find("Enemy Spawn Point"),
                travelDuration = 1.2f,
                holdDuration = 0.15f,
                triggerBarrierDuringThisShot = true,
                barrierTriggerNormalizedTime = 0.6f
            }
        });
        SceneFile.Set(director, "barrierRoot", barrier.gameObject);
        SceneFile.Set(director, "barrierVisualRoot", barrierVisual.transform);
        SceneFile.Set(director, "barrierAppearCue", Cue("Barrier Appear", 0.5f, AudioBusType.SFX));
        SceneFile.Set(director, "nameBanner", banner);
        return director;
    }

    // ---------------- lights, glows and sounds ----------------

    private static CombatVfxDirector BuildCombatVfx(Transform arena)
    {
        // Two room lamps hang over the start at z ±2, two arena lamps flank the enemy at x ±2, and
        // one accent lamp hangs at z -10, between player and enemy.
        LightGroupController room = LightGroup("Room Lights", new Vector3(0f, 3f, -2f), new Vector3(0f, 3f, 2f));
        LightGroupController arenaLights = LightGroup("Arena Lights", new Vector3(-2f, 3f, -8f), new Vector3(2f, 3f, -8f));
        LightGroupController accent = LightGroup("Accent Lights", new Vector3(0f, 2.5f, -10f));

        // BuildCombatVfx finds the circle by the name BuildArena gave it, which is why it runs
        // after the arena.
        Transform circle = arena.Find("Summon Circle");
        MagicGlowController circleGlow = circle.gameObject.AddComponent<MagicGlowController>();
        Light circleLight = Child(circle, "Circle Light").AddComponent<Light>();
        // The circle's glow is given its own child Light to drive.
        SceneFile.Set(circleGlow, "linkedLights", new[] { circleLight });
        SceneFile.Set(circleGlow, "idleMode", MagicGlowController.GlowIdleMode.Solid);

        // The pedestal's body rises from the floor to 1 m at (0, 0, -2), so a 0.01 m slab at y
        // 1.01 rests just on its top.
        GameObject pedestalRune = Root("Pedestal Rune");
        pedestalRune.transform.position = new Vector3(0f, 1.01f, -2f);
        pedestalRune.transform.localScale = new Vector3(0.5f, 0.01f, 0.5f);
        pedestalRune.AddComponent<MeshRenderer>().sharedMaterial = placeholderMaterial;
        MagicGlowController runeGlow = pedestalRune.AddComponent<MagicGlowController>();
        SceneFile.Set(runeGlow, "idleMode", MagicGlowController.GlowIdleMode.Solid);

        CombatVfxDirector vfx = Root("Combat VFX").AddComponent<CombatVfxDirector>();
        SceneFile.Set(vfx, "playerDamagedCue", Cue("Player Damaged", 0.3f, AudioBusType.SFX));
        SceneFile.Set(vfx, "playerHealedCue", Cue("Player Healed", 0.3f, AudioBusType.SFX));
        SceneFile.Set(vfx, "enemyHitCue", Cue("Enemy Hit", 0.3f, AudioBusType.SFX));
        SceneFile.Set(vfx, "enemyWeaknessHitCue", Cue("Enemy Weakness Hit", 0.3f, AudioBusType.SFX));
        SceneFile.Set(vfx, "enemyResistanceHitCue", Cue("Enemy Resistance Hit", 0.3f, AudioBusType.SFX));
        SceneFile.Set(vfx, "summonCircleGlow", circleGlow);
        // The rune is the only extra glow beyond the summon circle.
        SceneFile.Set(vfx, "extraCombatGlows", new[] { runeGlow });
        SceneFile.Set(vfx, "roomLightGroup", room);
        SceneFile.Set(vfx, "arenaLightGroup", arenaLights);
        SceneFile.Set(vfx, "accentLightGroup", accent);
        return vfx;
    }

    /// <summary>
    /// A group of hanging lamps, each swinging on its own pivot.
    /// </summary>
    private static LightGroupController LightGroup(string name, params Vector3[] positions)
    {
        GameObject go = Root(name);
        var units = new List<LightGroupController.LightUnit>();
        for (int i = 0; i < positions.Length; i++)
        {
            // Lamps are numbered from 0 in the order of the positions passed, one pivot per
            // position.
            Transform pivot = Point(go.transform, "Lamp Pivot " + i, positions[i]);
            // Each lamp hangs 0.4 m below its pivot. The pivot, not the lamp, is the shake
            // transform, so a swing moves the lamp around that pivot.
            Light lamp = Point(pivot, "Lamp " + i, new Vector3(0f, -0.4f, 0f)).gameObject.AddComponent<Light>();
            lamp.intensity = 1.2f;
            units.Add(new LightGroupController.LightUnit { lightRef = lamp, shakeTransform = pivot });
        }

        LightGroupController group = go.AddComponent<LightGroupController>();
        SceneFile.Set(group, "lights", units.ToArray());
        return group;
    }

    // ---------------- the fight ----------------

    private static void BuildCombatManager(Transform arena, CombatVfxDirector vfx, CombatIntroDirector intro)
    {
        // The prefab goes into the static field because BuildRitual later hands it to the
        // RitualManager.
        enemyPrefab = BuildEnemyPrefab();

        CombatManager combat = Root("Combat Manager").AddComponent<CombatManager>();
        // The manager's points are public fields set directly, and its cues and flags are private
        // fields set through SceneFile.Set. All five points must carry the names BuildArena gave
        // them.
        combat.enemySpawnPoint = arena.Find("Enemy Spawn Point");
        combat.playerCombatPoint = arena.Find("Player Combat Point");
        combat.battleCameraPoint = arena.Find("Battle Camera Point");
        combat.lootRevealCameraPoint = arena.Find("Loot Reveal Camera Point");
        combat.lootRevealCloseCameraPoint = arena.Find("Loot Reveal Close Camera Point");
        SceneFile.Set(combat, "battleMusicCue", Cue("Battle Music", 120f, AudioBusType.Music));
        SceneFile.Set(combat, "victoryCue", Cue("Victory", 2f, AudioBusType.SFX));
        SceneFile.Set(combat, "defeatCue", Cue("Defeat", 2f, AudioBusType.SFX));
        // With the legacy flag on, the manager is pointed at the CombatUI HUD, although the
        // in-world display is also built.
        SceneFile.Set(combat, "useLegacyCombatUI", true);
        SceneFile.Set(combat, "combatVfxDirector", vfx);
        SceneFile.Set(combat, "combatIntroDirector", intro);
    }

    /// <summary>
    /// The ritual's enemy: one action of each kind, weak to fire, resisting cold, dropping two
    /// fangs.
    /// </summary>
    private static GameObject BuildEnemyPrefab()
    {
        // Burn(name, magnitude, duration): a burn of magnitude 1 lasting 2, used only by the Brand
        // action.
        StatusEffect brand = Burn("Searing Brand", 1, 2);

        GameObject prefab = SceneFile.Prefab("Hollow Wretch");
        // Idle and attack visuals are 1.6 tall and centred at 0.8, so both stand on the floor. The
        // attack one is pushed 0.3 forward. The hurt one is 1.4 tall and centred at 0.7, so it
        // also stands on the floor, 0.2 back.
        GameObject idle = Shape(prefab.transform, "Idle Visual", new Vector3(0f, 0.8f, 0f), new Vector3(0.9f, 1.6f, 0.9f));
        GameObject attack = Shape(prefab.transform, "Attack Visual", new Vector3(0f, 0.8f, 0.3f), new Vector3(0.9f, 1.6f, 0.9f));
        GameObject hurt = Shape(prefab.transform, "Hurt Visual", new Vector3(0f, 0.7f, -0.2f), new Vector3(0.9f, 1.4f, 0.9f));
        Transform dropPoint = Point(prefab.transform, "Drop Point", new Vector3(0f, 0.3f, 0.8f));

        EnemyUnit enemy = prefab.AddComponent<EnemyUnit>();
        enemy.enemyName = "Hollow Wretch";
        enemy.level = 2;
        enemy.maxHealth = 6;
        enemy.tags = new List<string> { "undead" };
        enemy.vulnerabilities = new List<DamageType> { DamageType.Fire };
        enemy.resistances = new List<DamageType> { DamageType.Cold };
        enemy.idleVisual = idle;
        enemy.attackVisual = attack;
        enemy.hurtVisual = hurt;
        enemy.dropSpawnPoint = dropPoint;
        // Each action sets only the fields its type uses; the rest keep their defaults. Claw
        // leaves damageType unset, and only Claw is marked noisy.
        enemy.actions = new List<EnemyAction>
        {
            new EnemyAction { name = "Claw", description = "Rakes with bone claws.", actionType = EnemyActionType.Attack, damage = 2, isNoisy = true },
            new EnemyAction { name = "Husk Shell", description = "Hardens its husk and rams with it.", actionType = EnemyActionType.GainArmorAndStrikeWithArmor, armorGain = 1 },
            new EnemyAction { name = "Brand", description = "Brands the player; worse on a burning one.", actionType = EnemyActionType.ApplyBurnWithBonusIfAlreadyBurning, damageType = DamageType.Fire, statusEffect = brand, bonusDamageIfTargetAlreadyBurning = 2 },
            new EnemyAction { name = "Rot Flurry", description = "Opens a rotting wound, then strikes twice.", actionType = EnemyActionType.ApplyPlayerVulnerabilityAndMultiHit, damage = 1, damageType = DamageType.Necrotic, hitCount = 2, vulnerabilityTurns = 1 },
            new EnemyAction { name = "Grave Chord", description = "Strikes with bone, frost and rot.", actionType = EnemyActionType.TripleElementStrike, damage = 1, damageType = DamageType.Physical, secondDamageType = DamageType.Cold, thirdDamageType = DamageType.Necrotic }
        };

        GameObject fang = SceneFile.Prefab("Wretch Fang");
        // The fang gets its own carriable prefab with a 0.1 × 0.05 × 0.2 size, and the enemy's
        // guaranteed drops list it with a count of 2.
        Carriable(fang, new Vector3(0.1f, 0.05f, 0.2f));
        enemy.guaranteedDrops = new List<EnemyDropEntry> { new EnemyDropEntry { prefab = fang, count = 2 } };
        return prefab;
    }

    // ---------------- the legacy combat HUD ----------------

    private static void BuildLegacyCombatHud()
    {
        GameObject canvas = Canvas("Combat HUD");
        GameObject root = Panel(canvas.transform, "Combat UI");
        // Saved inactive: the combat opens it and its end hides it again.
        root.SetActive(false);

        // Every HUD text, bar and button is a child of the inactive root, so they show and hide
        // together with it.
        CombatUI ui = root.AddComponent<CombatUI>();
        ui.manaText = Text(root.transform, "Mana Text", "");
        ui.daggerUsesText = Text(root.transform, "Dagger Uses Text", "");
        ui.playerHpText = Text(root.transform, "Player HP Text", "");
        ui.playerHpBar = Slider(root.transform, "Player HP Bar");
        ui.playerArmorText = Text(root.transform, "Player Armor Text", "");
        ui.endTurnButton = Button(root.transform, "End Turn Button", "End Turn");
        ui.daggerButton = Button(root.transform, "Dagger Button", "Stab");
        ui.enemyHpText = Text(root.transform, "Enemy HP Text", "");
        ui.enemyHpBar = Slider(root.transform, "Enemy HP Bar");
        ui.enemyArmorText = Text(root.transform, "Enemy Armor Text", "");

        GameObject weak = Panel(root.transform, "Enemy Weaknesses");
        // Weaknesses and resistances each get a CanvasGroup on their panel and use that panel as
        // the parent for their icons.
        ui.vulnerabilitiesGroup = weak.AddComponent<CanvasGroup>();
        ui.vulnerabilitiesIconsParent = weak.transform;
        GameObject resist = Panel(root.transform, "Enemy Resistances");
        ui.resistancesGroup = resist.AddComponent<CanvasGroup>();
        ui.resistancesIconsParent = resist.transform;
        ui.playerEffectsParent = Panel(root.transform, "Player Effects").transform;
        ui.enemyEffectsParent = Panel(root.transform, "Enemy Effects").transform;

        // Trait and effect icons are built as UI prefabs with an icon image and one text. The HUD
        // keeps them as traitIconPrefab and effectIconPrefab.
        GameObject traitIcon = UiPrefab("Trait Icon");
        CombatTraitIconUI traitIconUI = traitIcon.AddComponent<CombatTraitIconUI>();
        traitIconUI.iconImage = Image(traitIcon.transform, "Icon");
        traitIconUI.fallbackText = Text(traitIcon.transform, "Trait Name", "");
        ui.traitIconPrefab = traitIconUI;

        GameObject effectIcon = UiPrefab("Effect Icon");
        CombatEffectIconUI effectIconUI = effectIcon.AddComponent<CombatEffectIconUI>();
        effectIconUI.iconImage = Image(effectIcon.transform, "Icon");
        effectIconUI.valueText = Text(effectIcon.transform, "Effect Value", "");
        ui.effectIconPrefab = effectIconUI;

        GameObject banner = Panel(root.transform, "Enemy Action Banner");
        // The enemy-action banner has both its GameObject and its CanvasGroup handed to the HUD.
        ui.enemyActionBannerRoot = banner;
        ui.enemyActionBannerGroup = banner.AddComponent<CanvasGroup>();
        ui.enemyActionTitleText = Text(banner.transform, "Enemy Action Title", "");
    }

    // ---------------- the in-world combat display ----------------

    /// <summary>
    /// Crystal bars, trait rows and the End Turn / Dagger buttons around the fight, a screen tooltip,
    /// and the raycaster that hovers and clicks them.
    /// </summary>
    private static void BuildWorldCombatDisplay()
    {
        // This tooltip instance goes both to the display root and to the raycaster.
        GameObject tooltipCanvas = Canvas("Combat Tooltip");
        GameObject panel = Panel(tooltipCanvas.transform, "Tooltip Panel");
        WorldCombatTooltip tooltip = tooltipCanvas.AddComponent<WorldCombatTooltip>();
        SceneFile.Set(tooltip, "root", (RectTransform)panel.transform);
        SceneFile.Set(tooltip, "titleText", Text(panel.transform, "Tooltip Title", ""));
        SceneFile.Set(tooltip, "descriptionText", Text(panel.transform, "Tooltip Description", ""));

        GameObject go = Root("Combat World UI");
        // The retreat point lies 0.5 m under the floor between the two fighters. Every bar uses it
        // as both its fallback spawn point and its retreat point.
        Transform retreat = Point(go.transform, "Crystal Retreat Point", new Vector3(0f, -0.5f, -10f));

        DiegeticCombatUIRoot ui = go.AddComponent<DiegeticCombatUIRoot>();
        // The player's column at x -1.35, z -10.8 stacks mana at 1.3, health at 1.5 and armor at
        // 1.7, with the dagger bar across at x 1.35. The enemy's health and armor sit over its
        // head at 2.1 and 2.4. Only the player's health bar gets PlayerHpReserveId.
        ui.playerHealthBar = CrystalBar(go.transform, "Player Health Bar", "HP Crystal", new Vector3(-1.35f, 1.5f, -10.8f), 0.3f, retreat, PlayerHpReserveId);
        ui.playerManaBar = CrystalBar(go.transform, "Player Mana Bar", "Mana Crystal", new Vector3(-1.35f, 1.3f, -10.8f), 0.3f, retreat, "");
        ui.playerArmorBar = CrystalBar(go.transform, "Player Armor Bar", "Armor Crystal", new Vector3(-1.35f, 1.7f, -10.8f), 0.3f, retreat, "");
        ui.playerDaggerBar = CrystalBar(go.transform, "Player Dagger Bar", "Dagger Crystal", new Vector3(1.35f, 1.5f, -10.8f), 0.3f, retreat, "");
        ui.enemyHealthBar = CrystalBar(go.transform, "Enemy Health Bar", "Enemy HP Crystal", new Vector3(0f, 2.1f, -8f), 0.5f, retreat, "");
        ui.enemyArmorBar = CrystalBar(go.transform, "Enemy Armor Bar", "Enemy Armor Crystal", new Vector3(0f, 2.4f, -8f), 0.5f, retreat, "");

        // One trait-token prefab serves both the player's and the enemy's row.
        DiegeticTraitTokenView token = BuildTraitTokenPrefab();
        ui.playerTraitsRow = TraitRow(go.transform, "Player Traits Row", new Vector3(-1.35f, 1.95f, -10.8f), token);
        ui.enemyTraitsRow = TraitRow(go.transform, "Enemy Traits Row", new Vector3(0f, 2.75f, -8f), token);

        // Both buttons sit in the dagger bar's column at x 1.35, End Turn at 1.15 and Dagger at
        // 0.85.
        ui.endTurnButton = CombatButton(go.transform, "World End Turn", DiegeticCombatButtonAction.EndTurn, new Vector3(1.35f, 1.15f, -10.8f),
            "End Turn", "The enemy acts, burns tick, and your mana returns.");
        ui.daggerButton = CombatButton(go.transform, "World Dagger", DiegeticCombatButtonAction.Dagger, new Vector3(1.35f, 0.85f, -10.8f),
            "Dagger", "Stab the enemy. Uses return each turn.");
        ui.tooltip = tooltip;

        CombatWorldUIPresenter presenter = go.AddComponent<CombatWorldUIPresenter>();
        SceneFile.Set(presenter, "uiRoot", ui);
        SceneFile.Set(presenter, "verboseLogs", false);

        SceneFile.Set(Root("World Combat Raycaster").AddComponent<WorldCombatUIRaycaster>(), "tooltip", tooltip);
    }

    /// <summary>
    /// A bar of crystals scaled down around its point; each bar has its own crystal prefab.
    /// </summary>
    private static DiegeticCrystalBar CrystalBar(Transform parent, string name, string crystalName, Vector3 position, float scale, Transform retreat, string reserveId)
    {
        // Each call makes a fresh crystal prefab named for its bar and scaled to 0.25, so bars
        // never share a crystal prefab.
        GameObject crystal = SceneFile.Prefab(crystalName);
        crystal.transform.localScale = Vector3.one * 0.25f;

        GameObject go = Point(parent, name, position).gameObject;
        // The bar is scaled by its argument: 0.3 for the player's bars and 0.5 for the enemy's.
        go.transform.localScale = Vector3.one * scale;
        DiegeticCrystalBar bar = go.AddComponent<DiegeticCrystalBar>();
        SceneFile.Set(bar, "unitPrefab", Crystal(crystal));
        SceneFile.Set(bar, "fallbackSpawnPoint", retreat);
        SceneFile.Set(bar, "retreatPoint", retreat);
        SceneFile.Set(bar, "sceneReserveId", reserveId);
        return bar;
    }

    private static DiegeticTraitTokenView BuildTraitTokenPrefab()
    {
        GameObject prefab = SceneFile.Prefab("Trait Token");
        // The collider is 0.2 × 0.2 × 0.05 and the visual a little smaller at 0.18 × 0.18 × 0.04.
        Box(prefab, new Vector3(0.2f, 0.2f, 0.05f));
        GameObject visual = Shape(prefab.transform, "Token Visual", Vector3.zero, new Vector3(0.18f, 0.18f, 0.04f));
        DiegeticTraitTokenView token = prefab.AddComponent<DiegeticTraitTokenView>();
        SceneFile.Set(token, "visualRoot", visual.transform);
        // The token's visual is its only highlight renderer.
        SceneFile.Set(token, "highlightRenderers", new Renderer[] { visual.GetComponent<MeshRenderer>() });
        return token;
    }

    private static DiegeticTraitRow TraitRow(Transform parent, string name, Vector3 position, DiegeticTraitTokenView token)
    {
        GameObject go = Point(parent, name, position).gameObject;
        DiegeticTraitRow row = go.AddComponent<DiegeticTraitRow>();
        // The row is given 0.25 as spacing and the shared token as its fallback prefab.
        SceneFile.Set(row, "spacing", 0.25f);
        SceneFile.Set(row, "fallbackTokenPrefab", token);
        SceneFile.Set(row, "verboseLogs", false);
        return row;
    }

    /// <summary>
    /// A world button that rises from under the floor to its shown pose while the fight runs.
    /// </summary>
    private static DiegeticCombatButton CombatButton(Transform parent, string name, DiegeticCombatButtonAction action, Vector3 shown, string title, string description)
    {
        Transform shownPose = Point(parent, name + " Shown Pose", shown);
        // The hidden pose keeps the shown x and z but sits at y -1, under the floor. For End Turn
        // that is (1.35, -1, -10.8) against a shown (1.35, 1.15, -10.8).
        Transform hiddenPose = Point(parent, name + " Hidden Pose", new Vector3(shown.x, -1f, shown.z));

        // The button is created at the hidden pose.
        GameObject go = Point(parent, name, hiddenPose.localPosition).gameObject;
        // The click box matches the visual's 0.4 × 0.22 × 0.08 size, so the clickable area is what
        // the player sees.
        BoxCollider click = Box(go, new Vector3(0.4f, 0.22f, 0.08f));
        GameObject visual = Shape(go.transform, "Button Visual", Vector3.zero, new Vector3(0.4f, 0.22f, 0.08f));

        DiegeticCombatButton button = go.AddComponent<DiegeticCombatButton>();
        SceneFile.Set(button, "actionType", action);
        SceneFile.Set(button, "hiddenPose", hiddenPose);
        SceneFile.Set(button, "shownPose", shownPose);
        SceneFile.Set(button, "visualRoot", visual.transform);
        SceneFile.Set(button, "highlightRenderers", new Renderer[] { visual.GetComponent<MeshRenderer>() });
        SceneFile.Set(button, "clickCollider", click);
        SceneFile.Set(button, "tooltipTitle", title);
        SceneFile.Set(button, "tooltipDescription", description);
        return button;
    }

    // ---------------- the hand ----------------

    /// <summary>
    /// The cards float in a fan before the fighting player; a ritual dagger lies to their left.
    /// </summary>
    private static void BuildCombatHand()
    {
        GameObject prefab = SceneFile.Prefab("Combat Card");
        // The card's face is its local YZ plane; the view's facing fix turns it to the camera.
        Box(prefab, new Vector3(0.02f, 0.7f, 0.5f));
        GameObject face = Shape(prefab.transform, "Card Face", Vector3.zero, new Vector3(0.02f, 0.7f, 0.5f));
        Child(prefab.transform, "Sprite").AddComponent<SpriteRenderer>();
        // The card prefab carries four named child text nodes, Title, Description, Mana and Uses,
        // each with a TextMeshPro.
        foreach (string node in new[] { "Title", "Description", "Mana", "Uses" })
            Child(prefab.transform, node).AddComponent<TextMeshPro>();
        CombatCardView view = prefab.AddComponent<CombatCardView>();
        // Only the face renderer is tinted.
        view.tintRenderers = new Renderer[] { face.GetComponent<MeshRenderer>() };

        GameObject hand = Root("Combat Hand");
        hand.transform.position = new Vector3(0f, 1.05f, 1.1f);
        CombatHandView handView = hand.AddComponent<CombatHandView>();
        // A root named "Player" must already be in roots; otherwise Find returns null and reading
        // .transform throws.
        handView.player = roots.Find(r => r.name == "Player").transform;
        handView.cardViewPrefab = view;

        GameObject dagger = Root("Ritual Dagger");
        // The dagger lies at the player's column, x -1.35, z -10.8, at the same height as the
        // Dagger button across from it.
        dagger.transform.position = new Vector3(-1.35f, 0.85f, -10.8f);
        Box(dagger, new Vector3(0.4f, 0.06f, 0.1f));
        dagger.AddComponent<CombatDaggerView>();
    }

    // ---------------- the pedestal and the starting cards ----------------

    /// <summary>
    /// Facing back (-z) from the start: the pedestal 2 m ahead, a shelf of four upright starting cards to
    /// its left on an arc 2 m around the start (30°, 40°, 50° and 60° left of straight back).
    /// </summary>
    private static void BuildPedestalAndCards()
    {
        GameObject pedestalGo = Root("Spell Pedestal");
        pedestalGo.transform.position = new Vector3(0f, 0f, -2f);
        // The body box is 1 m tall and centred 0.5 m up, so the pedestal's top is at 1 m.
        Box(Child(pedestalGo.transform, "Pedestal Body"), new Vector3(0.6f, 1f, 0.6f), new Vector3(0f, 0.5f, 0f));
        // The trigger box on the root spans 1.0 to 1.7 m in height, just above the body's top, and
        // is shifted 0.15 m along local z.
        Box(pedestalGo, new Vector3(1.2f, 0.7f, 1.3f), new Vector3(0f, 1.35f, 0.15f), trigger: true);
        spellPedestal = pedestalGo.AddComponent<SpellPedestal>();
        spellPedestal.maxSlots = 3;
        // With three slots from x -0.3 in steps of 0.3, the slots sit at x -0.3, 0 and 0.3, 1.22 m
        // up, inside the trigger box.
        SceneFile.Set(spellPedestal, "firstSlotLocalPosition", new Vector3(-0.3f, 1.22f, 0f));
        SceneFile.Set(spellPedestal, "slotLocalSpacing", new Vector3(0.3f, 0f, 0f));

        GameObject shelf = Root("Card Shelf");
        // The shelf stands at (1.35, 0, -1.35), at 45° to the left of straight back, where the
        // card arc passes.
        shelf.transform.position = new Vector3(1.35f, 0f, -1.35f);
        Box(shelf, new Vector3(1f, 1.4f, 1f), new Vector3(0f, 0.7f, 0f));

        // Burn is magnitude 1 for 1 turn; Searing Burn is magnitude 2 for 1 turn.
        StatusEffect burn = Burn("Burn", 1, 1);
        StatusEffect searingBurn = Burn("Searing Burn", 2, 1);

        // Arguments after the description are mana cost, uses per battle, rarity, noisy, then
        // effects. Ash Whisper passes no effect, so its effect list is empty.
        spellCards.Add(SpellCard("ember_burst", "Ember Burst", "Spend all your mana: the enemy burns a turn for each.", 1, 2, CardRarity.Common, false, BurnEffect(burn)));
        spellCards.Add(SpellCard("cinder_rite", "Cinder Rite", "A loud rite: spend all your mana on a searing burn.", 2, 1, CardRarity.Uncommon, true, BurnEffect(searingBurn)));
        spellCards.Add(SpellCard("ash_whisper", "Ash Whisper", "A quiet word of ash.", 1, 0, CardRarity.Common, false));
        spellCards.Add(SpellCard("great_pyre", "Great Pyre", "More mana than a lone keeper holds.", 4, 1, CardRarity.Rare, true, BurnEffect(searingBurn)));

        cardItemPrefab = BuildCardItemPrefab();
        Transform startingCards = Root("Starting Cards").transform;
        for (int i = 0; i < spellCards.Count; i++)
        {
            // i = 0 gives 30°, i.e. (2·sin 30°, 1.6, -2·cos 30°) = (1.0, 1.6, -1.73). i = 3 gives
            // 60°, i.e. (1.73, 1.6, -1.0). All four stay 2 m from the start horizontally.
            float angle = (30f + 10f * i) * Mathf.Deg2Rad;
            Vector3 position = new Vector3(2f * Mathf.Sin(angle), 1.6f, -2f * Mathf.Cos(angle));
            // Each card's forward points back at the start, flattened to the floor plane, so the
            // card stands upright.
            CardItem card = Object.Instantiate(cardItemPrefab, position, Quaternion.LookRotation(-new Vector3(position.x, 0f, position.z), Vector3.up), startingCards);
            card.name = "Card " + spellCards[i].displayName;
            // The card data is assigned after Instantiate, so each instance carries its own
            // starting card.
            card.cardData = spellCards[i];
        }
    }

    private static StatusEffect Burn(string name, int magnitude, int duration)
    {
        StatusEffect burn = ScriptableObject.CreateInstance<StatusEffect>();
        // The asset name and the display name are the same string.
        burn.name = burn.displayName = name;
        burn.type = StatusEffectType.Burn;
        burn.magnitude = magnitude;
        burn.duration = duration;
        return burn;
    }

    private static CardEffectData BurnEffect(StatusEffect burn)
    {
        BurnForSpentManaCardEffect effect = ScriptableObject.CreateInstance<BurnForSpentManaCardEffect>();
        effect.name = "Burn For Spent Mana (" + burn.displayName + ")";
        effect.burnEffect = burn;
        // Every burn effect made here has minimumTurns 1.
        effect.minimumTurns = 1;
        return effect;
    }

    private static SpellCardData SpellCard(string id, string displayName, string description, int manaCost, int usesPerBattle, CardRarity rarity, bool noisy, params CardEffectData[] effects)
    {
        SpellCardData card = ScriptableObject.CreateInstance<SpellCardData>();
        // The asset name and the cardId are both the id.
        card.name = card.cardId = id;
        card.displayName = displayName;
        card.description = description;
        card.manaCost = manaCost;
        card.usesPerBattle = usesPerBattle;
        card.rarity = rarity;
        card.isNoisy = noisy;
        // The params array is copied into a new list, so each card owns its effect list.
        card.effects = new List<CardEffectData>(effects);
        return card;
    }

    /// <summary>
    /// An upright card the player can carry: 0.3 wide, 0.4 tall, with its title and cost written on
    /// it.
    /// </summary>
    private static CardItem BuildCardItemPrefab()
    {
        GameObject prefab = SceneFile.Prefab("Spell Card");
        // The carriable size is 0.3 × 0.4 × 0.02, upright with 0.02 m of thickness.
        Carriable(prefab, new Vector3(0.3f, 0.4f, 0.02f));
        CardItem card = prefab.AddComponent<CardItem>();
        card.titleText = Child(prefab.transform, "Card Title").AddComponent<TextMeshPro>();
        card.manaText = Child(prefab.transform, "Card Mana").AddComponent<TextMeshPro>();
        card.artRenderer = Child(prefab.transform, "Card Art").AddComponent<SpriteRenderer>();
        return card;
    }

    // ---------------- the ritual ----------------

    /// <summary>
    /// The ritual stand 45° right of straight back, 1.7 m from the start; hold E there to start the
    /// fight.
    /// </summary>
    private static void BuildRitual()
    {
        GameObject stand = Root("Ritual Stand");
        stand.transform.position = new Vector3(-1.2f, 0f, -1.2f);
        // The stand's box is 1.8 m tall and centred 0.9 m up, so it stands on the floor.
        Box(stand, new Vector3(0.5f, 1.8f, 0.5f), new Vector3(0f, 0.9f, 0f));
        RitualStand ritualStand = stand.AddComponent<RitualStand>();

        GameObject canvas = Canvas("Ritual Progress");
        GameObject bar = Panel(canvas.transform, "Ritual Progress Bar");
        // The progress bar's CanvasGroup and fill image go to the stand, and the label is a fixed
        // text under the bar.
        ritualStand.progressCanvasGroup = bar.AddComponent<CanvasGroup>();
        Text(bar.transform, "Ritual Progress Label", "Hold [E] to begin the ritual");
        ritualStand.progressFillImage = Image(bar.transform, "Ritual Progress Fill");

        RitualManager ritual = Root("Ritual Manager").AddComponent<RitualManager>();
        // The ritual manager reads spellPedestal and enemyPrefab, which is why BuildRitual runs
        // after BuildPedestalAndCards and BuildCombatManager.
        SceneFile.Set(ritual, "pedestal", spellPedestal);
        SceneFile.Set(ritual, "enemyPrefab", enemyPrefab);
    }
}
