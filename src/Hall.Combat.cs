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
    /// <summary>The pedestal whose laid cards are the deck (the fixer's card slot upgrades act on it).</summary>
    internal static SpellPedestal spellPedestal;
    /// <summary>A world spell card as carried around the hall (the card vendor's cards are made from it).</summary>
    internal static CardItem cardItemPrefab;
    /// <summary>The spell card assets of the starting cards.</summary>
    internal static readonly List<SpellCardData> spellCards = new List<SpellCardData>();
    /// <summary>The enemy the ritual summons.</summary>
    internal static GameObject enemyPrefab;
    /// <summary>Where the player stands while fighting.</summary>
    internal static Transform playerCombatPoint;

    /// <summary>The scene crystal reserve lends the player's health bar its crystals under this id.</summary>
    private const string PlayerHpReserveId = "player_hp";

    private static Material placeholderMaterial;

    static partial void BuildCombat()
    {
        spellCards.Clear();
        placeholderMaterial = new Material(Shader.Find("Standard")) { name = "Placeholder" };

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
        PlayerStats stats = Root("Player Stats").AddComponent<PlayerStats>();
        stats.maxHealth = 10;
        stats.health = 10;

        Root("Reward System").AddComponent<RewardSystem>();

        GameObject canvas = Canvas("Screen Fader");
        canvas.GetComponent<Canvas>().sortingOrder = 100;
        GameObject panel = Child(canvas.transform, "Fade Panel", typeof(RectTransform));
        panel.AddComponent<Image>().color = Color.black;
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

        playerCombatPoint = CombatPoint(arena, "Player Combat Point", new Vector3(0f, 0f, -12f), Vector3.forward);
        CombatPoint(arena, "Enemy Spawn Point", new Vector3(0f, 0f, -8f), Vector3.back);
        CombatLookPoint(arena, "Battle Camera Point", new Vector3(0f, 1.75f, -12.4f), new Vector3(0f, 1f, -8f));
        CombatLookPoint(arena, "Loot Reveal Camera Point", new Vector3(1.5f, 2.2f, -10.5f), new Vector3(0f, 0.3f, -8f));
        CombatLookPoint(arena, "Loot Reveal Close Camera Point", new Vector3(0.6f, 1.2f, -9.2f), new Vector3(0f, 0.2f, -8f));

        CombatLookPoint(arena, "Intro Shot 1 From", new Vector3(3.5f, 2.6f, -4.5f), new Vector3(0f, 1f, -8f));
        CombatLookPoint(arena, "Intro Shot 1 To", new Vector3(2f, 2f, -6f), new Vector3(0f, 1f, -8f));
        CombatLookPoint(arena, "Intro Shot 2 From", new Vector3(-3f, 1.2f, -5f), new Vector3(0f, 1f, -8f));
        CombatLookPoint(arena, "Intro Shot 2 To", new Vector3(-1.6f, 1.5f, -6.2f), new Vector3(0f, 1f, -8f));

        GameObject circle = Child(arena, "Summon Circle");
        circle.transform.position = new Vector3(0f, 0.01f, -8f);
        circle.transform.localScale = new Vector3(2.4f, 0.02f, 2.4f);
        circle.AddComponent<MeshRenderer>().sharedMaterial = placeholderMaterial;
        return arena;
    }

    private static Transform CombatPoint(Transform parent, string name, Vector3 position, Vector3 forward)
    {
        Transform point = Child(parent, name).transform;
        point.position = position;
        point.rotation = Quaternion.LookRotation(forward, Vector3.up);
        return point;
    }

    private static Transform CombatLookPoint(Transform parent, string name, Vector3 position, Vector3 lookAt)
    {
        return CombatPoint(parent, name, position, lookAt - position);
    }

    private static Transform CombatFind(Transform root, string name)
    {
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            if (t.name == name)
                return t;
        return null;
    }

    /// <summary>A blank placeholder shape: an object with a renderer and no collider.</summary>
    private static GameObject CombatShape(Transform parent, string name, Vector3 localPosition, Vector3 localScale)
    {
        GameObject go = Child(parent, name);
        go.transform.localPosition = localPosition;
        go.transform.localScale = localScale;
        go.AddComponent<MeshRenderer>().sharedMaterial = placeholderMaterial;
        return go;
    }

    private static BoxCollider CombatBox(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    // ---------------- the intro ----------------

    /// <summary>Built before the director, so the banner's own Awake hides it first and the intro can show it.</summary>
    private static CombatIntroNameBanner BuildIntroBanner()
    {
        GameObject canvas = Canvas("Combat Intro Banner");
        GameObject bannerGo = Child(canvas.transform, "Name Banner", typeof(RectTransform));
        CanvasGroup group = bannerGo.AddComponent<CanvasGroup>();
        GameObject visual = Child(bannerGo.transform, "Banner Visual", typeof(RectTransform));
        TextMeshProUGUI nameText = Text(visual.transform, "Enemy Name", "");

        CombatIntroNameBanner banner = bannerGo.AddComponent<CombatIntroNameBanner>();
        SceneFile.Set(banner, "canvasGroup", group);
        SceneFile.Set(banner, "visualRoot", (RectTransform)visual.transform);
        SceneFile.Set(banner, "nameText", nameText);
        return banner;
    }

    private static CombatIntroDirector BuildIntroDirector(Transform arena, CombatIntroNameBanner banner)
    {
        GameObject barrier = Child(arena, "Ritual Barrier");
        barrier.transform.position = new Vector3(0f, 0f, -8f);
        GameObject barrierVisual = CombatShape(barrier.transform, "Barrier Visual", new Vector3(0f, 1.2f, 0f), new Vector3(3f, 2.4f, 3f));

        CombatIntroDirector director = Root("Combat Intro Director").AddComponent<CombatIntroDirector>();
        SceneFile.Set(director, "shots", new List<CombatIntroShot>
        {
            new CombatIntroShot
            {
                shotName = "Approach",
                fromPoint = CombatFind(arena, "Intro Shot 1 From"),
                toPoint = CombatFind(arena, "Intro Shot 1 To"),
                lookAtPoint = CombatFind(arena, "Enemy Spawn Point"),
                travelDuration = 1.2f,
                holdDuration = 0.15f
            },
            new CombatIntroShot
            {
                shotName = "Circle",
                fromPoint = CombatFind(arena, "Intro Shot 2 From"),
                toPoint = CombatFind(arena, "Intro Shot 2 To"),
                lookAtPoint = CombatFind(arena, "Enemy Spawn Point"),
                travelDuration = 1.2f,
                holdDuration = 0.15f,
                triggerBarrierDuringThisShot = true,
                barrierTriggerNormalizedTime = 0.6f
            }
        });
        SceneFile.Set(director, "barrierRoot", barrier);
        SceneFile.Set(director, "barrierVisualRoot", barrierVisual.transform);
        SceneFile.Set(director, "barrierAppearCue", Cue("Barrier Appear", 0.5f, AudioBusType.SFX));
        SceneFile.Set(director, "nameBanner", banner);
        return director;
    }

    // ---------------- lights, glows and sounds ----------------

    private static CombatVfxDirector BuildCombatVfx(Transform arena)
    {
        LightGroupController room = LightGroup("Room Lights", new Vector3(0f, 3f, -2f), new Vector3(0f, 3f, 2f));
        LightGroupController arenaLights = LightGroup("Arena Lights", new Vector3(-2f, 3f, -8f), new Vector3(2f, 3f, -8f));
        LightGroupController accent = LightGroup("Accent Lights", new Vector3(0f, 2.5f, -10f));

        MagicGlowController circleGlow = CombatFind(arena, "Summon Circle").gameObject.AddComponent<MagicGlowController>();
        Light circleLight = Child(CombatFind(arena, "Summon Circle"), "Circle Light").AddComponent<Light>();
        SceneFile.Set(circleGlow, "linkedLights", new[] { circleLight });
        SceneFile.Set(circleGlow, "idleMode", MagicGlowController.GlowIdleMode.Solid);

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
        SceneFile.Set(vfx, "extraCombatGlows", new[] { runeGlow });
        SceneFile.Set(vfx, "roomLightGroup", room);
        SceneFile.Set(vfx, "arenaLightGroup", arenaLights);
        SceneFile.Set(vfx, "accentLightGroup", accent);
        return vfx;
    }

    /// <summary>A group of hanging lamps, each swinging on its own pivot.</summary>
    private static LightGroupController LightGroup(string name, params Vector3[] positions)
    {
        GameObject go = Root(name);
        var units = new List<LightGroupController.LightUnit>();
        for (int i = 0; i < positions.Length; i++)
        {
            Transform pivot = Child(go.transform, "Lamp Pivot " + i).transform;
            pivot.position = positions[i];
            Light lamp = Child(pivot, "Lamp " + i).AddComponent<Light>();
            lamp.transform.localPosition = new Vector3(0f, -0.4f, 0f);
            lamp.intensity = 1.2f;
            lamp.color = new Color(1f, 0.85f, 0.6f);
            units.Add(new LightGroupController.LightUnit { lightRef = lamp, shakeTransform = pivot });
        }

        LightGroupController group = go.AddComponent<LightGroupController>();
        SceneFile.Set(group, "lights", units.ToArray());
        return group;
    }

    // ---------------- the fight ----------------

    private static void BuildCombatManager(Transform arena, CombatVfxDirector vfx, CombatIntroDirector intro)
    {
        enemyPrefab = BuildEnemyPrefab();

        CombatManager combat = Root("Combat Manager").AddComponent<CombatManager>();
        combat.enemySpawnPoint = CombatFind(arena, "Enemy Spawn Point");
        combat.playerCombatPoint = playerCombatPoint;
        combat.battleCameraPoint = CombatFind(arena, "Battle Camera Point");
        combat.lootRevealCameraPoint = CombatFind(arena, "Loot Reveal Camera Point");
        combat.lootRevealCloseCameraPoint = CombatFind(arena, "Loot Reveal Close Camera Point");
        SceneFile.Set(combat, "battleMusicCue", Cue("Battle Music", 120f, AudioBusType.Music));
        SceneFile.Set(combat, "victoryCue", Cue("Victory", 2f, AudioBusType.SFX));
        SceneFile.Set(combat, "defeatCue", Cue("Defeat", 2f, AudioBusType.SFX));
        SceneFile.Set(combat, "useLegacyCombatUI", true);
        SceneFile.Set(combat, "combatVfxDirector", vfx);
        SceneFile.Set(combat, "combatIntroDirector", intro);
    }

    /// <summary>The ritual's enemy: one action of each kind, weak to fire, resisting cold, dropping two fangs.</summary>
    private static GameObject BuildEnemyPrefab()
    {
        StatusEffect brand = ScriptableObject.CreateInstance<StatusEffect>();
        brand.name = "Searing Brand";
        brand.displayName = "Searing Brand";
        brand.type = StatusEffectType.Burn;
        brand.magnitude = 1;
        brand.duration = 2;

        GameObject prefab = SceneFile.Prefab("Hollow Wretch");
        GameObject idle = CombatShape(prefab.transform, "Idle Visual", new Vector3(0f, 0.8f, 0f), new Vector3(0.9f, 1.6f, 0.9f));
        GameObject attack = CombatShape(prefab.transform, "Attack Visual", new Vector3(0f, 0.8f, 0.3f), new Vector3(0.9f, 1.6f, 0.9f));
        GameObject hurt = CombatShape(prefab.transform, "Hurt Visual", new Vector3(0f, 0.7f, -0.2f), new Vector3(0.9f, 1.4f, 0.9f));
        Transform dropPoint = Child(prefab.transform, "Drop Point").transform;
        dropPoint.localPosition = new Vector3(0f, 0.3f, 0.8f);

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
        enemy.actions = new List<EnemyAction>
        {
            new EnemyAction { name = "Claw", description = "Rakes with bone claws.", actionType = EnemyActionType.Attack, damage = 2, isNoisy = true },
            new EnemyAction { name = "Husk Shell", description = "Hardens its husk and rams with it.", actionType = EnemyActionType.GainArmorAndStrikeWithArmor, armorGain = 1 },
            new EnemyAction { name = "Brand", description = "Brands the player; worse on a burning one.", actionType = EnemyActionType.ApplyBurnWithBonusIfAlreadyBurning, damageType = DamageType.Fire, statusEffect = brand, bonusDamageIfTargetAlreadyBurning = 2 },
            new EnemyAction { name = "Rot Flurry", description = "Opens a rotting wound, then strikes twice.", actionType = EnemyActionType.ApplyPlayerVulnerabilityAndMultiHit, damage = 1, damageType = DamageType.Necrotic, hitCount = 2, vulnerabilityTurns = 1 },
            new EnemyAction { name = "Grave Chord", description = "Strikes with bone, frost and rot.", actionType = EnemyActionType.TripleElementStrike, damage = 1, damageType = DamageType.Physical, secondDamageType = DamageType.Cold, thirdDamageType = DamageType.Necrotic }
        };

        ItemData fangData = ScriptableObject.CreateInstance<ItemData>();
        fangData.name = fangData.id = "wretch_fang";
        fangData.displayName = "Wretch Fang";
        GameObject fang = SceneFile.Prefab("Wretch Fang");
        fang.transform.localScale = new Vector3(0.1f, 0.05f, 0.2f);
        fang.AddComponent<BoxCollider>();
        fang.AddComponent<Rigidbody>();
        fang.AddComponent<DraggableObject>().itemData = fangData;
        enemy.guaranteedDrops = new List<EnemyDropEntry> { new EnemyDropEntry { prefab = fang, count = 2 } };
        return prefab;
    }

    // ---------------- the legacy combat HUD ----------------

    private static void BuildLegacyCombatHud()
    {
        GameObject canvas = Canvas("Combat HUD");
        GameObject root = Child(canvas.transform, "Combat UI", typeof(RectTransform));
        // Saved inactive: the combat opens it and its end hides it again.
        root.SetActive(false);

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

        GameObject weak = Child(root.transform, "Enemy Weaknesses", typeof(RectTransform));
        ui.vulnerabilitiesGroup = weak.AddComponent<CanvasGroup>();
        ui.vulnerabilitiesIconsParent = weak.transform;
        GameObject resist = Child(root.transform, "Enemy Resistances", typeof(RectTransform));
        ui.resistancesGroup = resist.AddComponent<CanvasGroup>();
        ui.resistancesIconsParent = resist.transform;
        ui.playerEffectsParent = Child(root.transform, "Player Effects", typeof(RectTransform)).transform;
        ui.enemyEffectsParent = Child(root.transform, "Enemy Effects", typeof(RectTransform)).transform;

        GameObject traitIcon = SceneFile.Prefab("Trait Icon");
        traitIcon.AddComponent<RectTransform>();
        CombatTraitIconUI traitIconUI = traitIcon.AddComponent<CombatTraitIconUI>();
        traitIconUI.iconImage = Child(traitIcon.transform, "Icon", typeof(RectTransform)).AddComponent<Image>();
        traitIconUI.fallbackText = Text(traitIcon.transform, "Trait Name", "");
        ui.traitIconPrefab = traitIconUI;

        GameObject effectIcon = SceneFile.Prefab("Effect Icon");
        effectIcon.AddComponent<RectTransform>();
        CombatEffectIconUI effectIconUI = effectIcon.AddComponent<CombatEffectIconUI>();
        effectIconUI.iconImage = Child(effectIcon.transform, "Icon", typeof(RectTransform)).AddComponent<Image>();
        effectIconUI.valueText = Text(effectIcon.transform, "Effect Value", "");
        ui.effectIconPrefab = effectIconUI;

        GameObject banner = Child(root.transform, "Enemy Action Banner", typeof(RectTransform));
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
        GameObject tooltipCanvas = Canvas("Combat Tooltip");
        GameObject panel = Child(tooltipCanvas.transform, "Tooltip Panel", typeof(RectTransform));
        WorldCombatTooltip tooltip = tooltipCanvas.AddComponent<WorldCombatTooltip>();
        SceneFile.Set(tooltip, "root", (RectTransform)panel.transform);
        SceneFile.Set(tooltip, "canvas", tooltipCanvas.GetComponent<Canvas>());
        SceneFile.Set(tooltip, "titleText", Text(panel.transform, "Tooltip Title", ""));
        SceneFile.Set(tooltip, "descriptionText", Text(panel.transform, "Tooltip Description", ""));

        GameObject go = Root("Combat World UI");
        Transform retreat = Child(go.transform, "Crystal Retreat Point").transform;
        retreat.position = new Vector3(0f, -0.5f, -10f);

        DiegeticCombatUIRoot ui = go.AddComponent<DiegeticCombatUIRoot>();
        ui.playerHealthBar = CrystalBar(go.transform, "Player Health Bar", "HP Crystal", new Vector3(-1.35f, 1.5f, -10.8f), 0.3f, retreat, PlayerHpReserveId);
        ui.playerManaBar = CrystalBar(go.transform, "Player Mana Bar", "Mana Crystal", new Vector3(-1.35f, 1.3f, -10.8f), 0.3f, retreat, "");
        ui.playerArmorBar = CrystalBar(go.transform, "Player Armor Bar", "Armor Crystal", new Vector3(-1.35f, 1.7f, -10.8f), 0.3f, retreat, "");
        ui.playerDaggerBar = CrystalBar(go.transform, "Player Dagger Bar", "Dagger Crystal", new Vector3(1.35f, 1.5f, -10.8f), 0.3f, retreat, "");
        ui.enemyHealthBar = CrystalBar(go.transform, "Enemy Health Bar", "Enemy HP Crystal", new Vector3(0f, 2.1f, -8f), 0.5f, retreat, "");
        ui.enemyArmorBar = CrystalBar(go.transform, "Enemy Armor Bar", "Enemy Armor Crystal", new Vector3(0f, 2.4f, -8f), 0.5f, retreat, "");

        DiegeticTraitTokenView token = BuildTraitTokenPrefab();
        ui.playerTraitsRow = TraitRow(go.transform, "Player Traits Row", new Vector3(-1.35f, 1.95f, -10.8f), token);
        ui.enemyTraitsRow = TraitRow(go.transform, "Enemy Traits Row", new Vector3(0f, 2.75f, -8f), token);

        ui.endTurnButton = WorldButton(go.transform, "World End Turn", DiegeticCombatButtonAction.EndTurn, new Vector3(1.35f, 1.15f, -10.8f),
            "End Turn", "The enemy acts, burns tick, and your mana returns.");
        ui.daggerButton = WorldButton(go.transform, "World Dagger", DiegeticCombatButtonAction.Dagger, new Vector3(1.35f, 0.85f, -10.8f),
            "Dagger", "Stab the enemy. Uses return each turn.");
        ui.tooltip = tooltip;

        CombatWorldUIPresenter presenter = go.AddComponent<CombatWorldUIPresenter>();
        SceneFile.Set(presenter, "uiRoot", ui);
        SceneFile.Set(presenter, "verboseLogs", false);

        WorldCombatUIRaycaster raycaster = Root("World Combat Raycaster").AddComponent<WorldCombatUIRaycaster>();
        SceneFile.Set(raycaster, "cam", roots.Find(r => r.name == "Main Camera").GetComponent<Camera>());
        SceneFile.Set(raycaster, "tooltip", tooltip);
    }

    /// <summary>A bar of crystals scaled down around its point; each bar has its own crystal prefab.</summary>
    private static DiegeticCrystalBar CrystalBar(Transform parent, string name, string crystalName, Vector3 position, float scale, Transform retreat, string reserveId)
    {
        GameObject crystal = SceneFile.Prefab(crystalName);
        crystal.transform.localScale = Vector3.one * 0.25f;
        DiegeticCrystalUnit unit = crystal.AddComponent<DiegeticCrystalUnit>();
        Transform visual = Child(crystal.transform, "Visual").transform;
        SceneFile.Set(unit, "visualRoot", visual);
        SceneFile.Set(unit, "filledVisual", CombatShape(visual, "Filled", Vector3.zero, Vector3.one));
        SceneFile.Set(unit, "emptyVisual", CombatShape(visual, "Empty", Vector3.zero, Vector3.one * 0.8f));

        GameObject go = Child(parent, name);
        go.transform.position = position;
        go.transform.localScale = Vector3.one * scale;
        DiegeticCrystalBar bar = go.AddComponent<DiegeticCrystalBar>();
        SceneFile.Set(bar, "unitPrefab", unit);
        SceneFile.Set(bar, "fallbackSpawnPoint", retreat);
        SceneFile.Set(bar, "retreatPoint", retreat);
        SceneFile.Set(bar, "sceneReserveId", reserveId);
        return bar;
    }

    private static DiegeticTraitTokenView BuildTraitTokenPrefab()
    {
        GameObject prefab = SceneFile.Prefab("Trait Token");
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.05f);
        GameObject visual = CombatShape(prefab.transform, "Token Visual", Vector3.zero, new Vector3(0.18f, 0.18f, 0.04f));
        DiegeticTraitTokenView token = prefab.AddComponent<DiegeticTraitTokenView>();
        SceneFile.Set(token, "visualRoot", visual.transform);
        SceneFile.Set(token, "highlightRenderers", new Renderer[] { visual.GetComponent<MeshRenderer>() });
        return token;
    }

    private static DiegeticTraitRow TraitRow(Transform parent, string name, Vector3 position, DiegeticTraitTokenView token)
    {
        GameObject go = Child(parent, name);
        go.transform.position = position;
        go.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
        DiegeticTraitRow row = go.AddComponent<DiegeticTraitRow>();
        SceneFile.Set(row, "spacing", 0.25f);
        SceneFile.Set(row, "fallbackTokenPrefab", token);
        SceneFile.Set(row, "verboseLogs", false);
        return row;
    }

    /// <summary>A world button that rises from under the floor to its shown pose while the fight runs.</summary>
    private static DiegeticCombatButton WorldButton(Transform parent, string name, DiegeticCombatButtonAction action, Vector3 shown, string title, string description)
    {
        Transform shownPose = Child(parent, name + " Shown Pose").transform;
        shownPose.position = shown;
        Transform hiddenPose = Child(parent, name + " Hidden Pose").transform;
        hiddenPose.position = new Vector3(shown.x, -1f, shown.z);

        GameObject go = Child(parent, name);
        go.transform.position = hiddenPose.position;
        BoxCollider click = CombatBox(go, Vector3.zero, new Vector3(0.4f, 0.22f, 0.08f));
        GameObject visual = CombatShape(go.transform, "Button Visual", Vector3.zero, new Vector3(0.4f, 0.22f, 0.08f));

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

    /// <summary>The cards float in a fan before the fighting player; a ritual dagger lies to their left.</summary>
    private static void BuildCombatHand()
    {
        GameObject prefab = SceneFile.Prefab("Combat Card");
        // The card's face is its local YZ plane; the view's facing fix turns it to the camera.
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.7f, 0.5f);
        GameObject face = CombatShape(prefab.transform, "Card Face", Vector3.zero, new Vector3(0.02f, 0.7f, 0.5f));
        Child(prefab.transform, "Sprite").AddComponent<SpriteRenderer>();
        foreach (string node in new[] { "Title", "Description", "Mana", "Uses" })
            Child(prefab.transform, node).AddComponent<TextMeshPro>();
        CombatCardView view = prefab.AddComponent<CombatCardView>();
        view.tintRenderers = new Renderer[] { face.GetComponent<MeshRenderer>() };

        GameObject hand = Root("Combat Hand");
        hand.transform.position = new Vector3(0f, 1.05f, 1.1f);
        CombatHandView handView = hand.AddComponent<CombatHandView>();
        handView.player = roots.Find(r => r.name == "Player").transform;
        handView.targetCamera = roots.Find(r => r.name == "Main Camera").GetComponent<Camera>();
        handView.cardViewPrefab = view;

        GameObject dagger = Root("Ritual Dagger");
        dagger.transform.position = new Vector3(-1.35f, 0.85f, -10.8f);
        CombatBox(dagger, Vector3.zero, new Vector3(0.4f, 0.06f, 0.1f));
        CombatShape(dagger.transform, "Dagger Visual", Vector3.zero, new Vector3(0.4f, 0.06f, 0.1f));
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
        GameObject body = Child(pedestalGo.transform, "Pedestal Body");
        CombatBox(body, new Vector3(0f, 0.5f, 0f), new Vector3(0.6f, 1f, 0.6f));
        CombatShape(body.transform, "Pedestal Visual", new Vector3(0f, 0.5f, 0f), new Vector3(0.6f, 1f, 0.6f));
        CombatBox(pedestalGo, new Vector3(0f, 1.35f, 0.15f), new Vector3(1.2f, 0.7f, 1.3f), trigger: true);
        spellPedestal = pedestalGo.AddComponent<SpellPedestal>();
        spellPedestal.maxSlots = 3;
        SceneFile.Set(spellPedestal, "firstSlotLocalPosition", new Vector3(-0.3f, 1.22f, 0f));
        SceneFile.Set(spellPedestal, "slotLocalSpacing", new Vector3(0.3f, 0f, 0f));

        GameObject shelf = Root("Card Shelf");
        shelf.transform.position = new Vector3(1.35f, 0f, -1.35f);
        CombatBox(shelf, new Vector3(0f, 0.7f, 0f), new Vector3(1f, 1.4f, 1f));
        CombatShape(shelf.transform, "Shelf Visual", new Vector3(0f, 0.7f, 0f), new Vector3(1f, 1.4f, 1f));

        StatusEffect burn = ScriptableObject.CreateInstance<StatusEffect>();
        burn.name = burn.displayName = "Burn";
        burn.type = StatusEffectType.Burn;
        burn.magnitude = 1;
        burn.duration = 1;
        StatusEffect searingBurn = ScriptableObject.CreateInstance<StatusEffect>();
        searingBurn.name = searingBurn.displayName = "Searing Burn";
        searingBurn.type = StatusEffectType.Burn;
        searingBurn.magnitude = 2;
        searingBurn.duration = 1;

        spellCards.Add(SpellCard("ember_burst", "Ember Burst", "Spend all your mana: the enemy burns a turn for each.", 1, 2, CardRarity.Common, false, BurnEffect(burn)));
        spellCards.Add(SpellCard("cinder_rite", "Cinder Rite", "A loud rite: spend all your mana on a searing burn.", 2, 1, CardRarity.Uncommon, true, BurnEffect(searingBurn)));
        spellCards.Add(SpellCard("ash_whisper", "Ash Whisper", "A quiet word of ash.", 1, 0, CardRarity.Common, false));
        spellCards.Add(SpellCard("great_pyre", "Great Pyre", "More mana than a lone keeper holds.", 4, 1, CardRarity.Rare, true, BurnEffect(searingBurn)));

        cardItemPrefab = BuildCardItemPrefab();
        Transform startingCards = Root("Starting Cards").transform;
        for (int i = 0; i < spellCards.Count; i++)
        {
            float angle = (30f + 10f * i) * Mathf.Deg2Rad;
            Vector3 position = new Vector3(2f * Mathf.Sin(angle), 1.6f, -2f * Mathf.Cos(angle));
            CardItem card = Object.Instantiate(cardItemPrefab, position, Quaternion.LookRotation(-new Vector3(position.x, 0f, position.z), Vector3.up), startingCards);
            card.name = "Card " + spellCards[i].displayName;
            card.cardData = spellCards[i];
        }
    }

    private static CardEffectData BurnEffect(StatusEffect burn)
    {
        BurnForSpentManaCardEffect effect = ScriptableObject.CreateInstance<BurnForSpentManaCardEffect>();
        effect.name = "Burn For Spent Mana (" + burn.displayName + ")";
        effect.burnEffect = burn;
        effect.minimumTurns = 1;
        return effect;
    }

    private static SpellCardData SpellCard(string id, string displayName, string description, int manaCost, int usesPerBattle, CardRarity rarity, bool noisy, params CardEffectData[] effects)
    {
        SpellCardData card = ScriptableObject.CreateInstance<SpellCardData>();
        card.name = card.cardId = id;
        card.displayName = displayName;
        card.description = description;
        card.manaCost = manaCost;
        card.usesPerBattle = usesPerBattle;
        card.rarity = rarity;
        card.isNoisy = noisy;
        card.effects = new List<CardEffectData>(effects);
        return card;
    }

    /// <summary>An upright card the player can carry: 0.3 wide, 0.4 tall, with its title and cost written on it.</summary>
    private static CardItem BuildCardItemPrefab()
    {
        GameObject prefab = SceneFile.Prefab("Spell Card");
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.4f, 0.02f);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<DraggableObject>();
        CombatShape(prefab.transform, "Card Visual", Vector3.zero, new Vector3(0.3f, 0.4f, 0.02f));
        CardItem card = prefab.AddComponent<CardItem>();
        card.titleText = Child(prefab.transform, "Card Title").AddComponent<TextMeshPro>();
        card.manaText = Child(prefab.transform, "Card Mana").AddComponent<TextMeshPro>();
        card.artRenderer = Child(prefab.transform, "Card Art").AddComponent<SpriteRenderer>();
        return card;
    }

    // ---------------- the ritual ----------------

    /// <summary>The ritual stand 45° right of straight back, 1.7 m from the start; hold E there to start the fight.</summary>
    private static void BuildRitual()
    {
        GameObject stand = Root("Ritual Stand");
        stand.transform.position = new Vector3(-1.2f, 0f, -1.2f);
        CombatBox(stand, new Vector3(0f, 0.9f, 0f), new Vector3(0.5f, 1.8f, 0.5f));
        CombatShape(stand.transform, "Stand Visual", new Vector3(0f, 0.9f, 0f), new Vector3(0.5f, 1.8f, 0.5f));
        RitualStand ritualStand = stand.AddComponent<RitualStand>();

        GameObject canvas = Canvas("Ritual Progress");
        GameObject bar = Child(canvas.transform, "Ritual Progress Bar", typeof(RectTransform));
        ritualStand.progressCanvasGroup = bar.AddComponent<CanvasGroup>();
        Text(bar.transform, "Ritual Progress Label", "Hold [E] to begin the ritual");
        Image fill = Child(bar.transform, "Ritual Progress Fill", typeof(RectTransform)).AddComponent<Image>();
        ritualStand.progressFillImage = fill;

        RitualManager ritual = Root("Ritual Manager").AddComponent<RitualManager>();
        SceneFile.Set(ritual, "pedestal", spellPedestal);
        SceneFile.Set(ritual, "enemyPrefab", enemyPrefab);
    }
}
