/*
 * Keeps the in-world combat display in step with the CombatManager singleton in two ways. It
 * subscribes to the manager's events, and it also polls the manager every frame in Update. Showing
 * waits until IsWorldUIRevealUnlocked returns true, but hiding at combat end does not check it.
 * RefreshAll reads player, enemy and manager state and pushes a bar only when its values differ
 * from the cached copies or the refresh is forced. It rebuilds trait tokens and sends a row only
 * when that row's text signature changes. The event handlers and the polling share the
 * lastKnownInCombat and hasInitializedFromCombat flags, so both paths agree on whether the display
 * is already shown.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class CombatWorldUIPresenter : MonoBehaviour
{
    [SerializeField] private DiegeticCombatUIRoot uiRoot;
    [SerializeField] private bool hideImmediatelyOnAwake = true;

    [Header("Tooltip text")]
    [SerializeField] private CombatTooltipTextSettings tooltipText = new();

    [Header("Damage type display names")]
    [SerializeField]
    private List<DamageTypeDisplayNameEntry> damageTypeDisplayNames = new()
    {
        new DamageTypeDisplayNameEntry { damageType = DamageType.Physical, displayName = "Physical" },
        new DamageTypeDisplayNameEntry { damageType = DamageType.Fire, displayName = "Fire" },
        new DamageTypeDisplayNameEntry { damageType = DamageType.Lightning, displayName = "Lightning" },
        new DamageTypeDisplayNameEntry { damageType = DamageType.Cold, displayName = "Cold" },
        new DamageTypeDisplayNameEntry { damageType = DamageType.Necrotic, displayName = "Necrotic" },
    };

    [Header("Debug")]
    [SerializeField] private bool verboseLogs = true;

    /// <summary>
    /// The manager whose events are currently hooked. Update compares it with
    /// CombatManager.Instance every frame to notice a replaced or vanished manager.
    /// </summary>
    private CombatManager subscribedCombatManager;

    /// <summary>
    /// In-combat state seen at the previous poll; Update compares it with the current state to find
    /// start and end edges. The event handlers also set it so the next poll does not see the same
    /// edge a second time.
    /// </summary>
    private bool lastKnownInCombat;
    /// <summary>
    /// False means the display has not yet been shown and force-refreshed for the current combat,
    /// so the next unlocked in-combat poll shows it and forces a full refresh.
    /// </summary>
    private bool hasInitializedFromCombat;

    /// <summary>
    /// int.MinValue acts as a sentinel: any real stat that is not int.MinValue differs from it, so
    /// the first refresh after a reset pushes every bar.
    /// </summary>
    private int cachedPlayerHp = int.MinValue;
    private int cachedPlayerMaxHp = int.MinValue;
    private int cachedPlayerMana = int.MinValue;
    private int cachedPlayerManaMax = int.MinValue;
    private int cachedPlayerArmor = int.MinValue;
    private int cachedPlayerDagger = int.MinValue;
    private int cachedPlayerDaggerMax = int.MinValue;

    private int cachedEnemyHp = int.MinValue;
    private int cachedEnemyMaxHp = int.MinValue;
    private int cachedEnemyArmor = int.MinValue;

    /// <summary>
    /// BuildTraitSignature returns an empty string for an empty token list, so an empty list
    /// matches this reset value and only reaches its row on a forced refresh.
    /// </summary>
    private string cachedPlayerTraitsSignature = "";
    private string cachedEnemyTraitsSignature = "";

    /// <summary>
    /// Snaps the display to its hidden state before any combat starts. Nothing happens if the flag
    /// is off or no root is assigned.
    /// </summary>
    private void Awake()
    {
        if (hideImmediatelyOnAwake && uiRoot != null)
        {
            if (verboseLogs)
                Debug.Log("[CombatWorldUIPresenter] Awake -> HideAnimated(true)");

            uiRoot.HideAnimated(true);
        }
    }

    /// <summary>
    /// Subscribes before the instant refresh, so a presenter enabled mid-combat is hooked to events
    /// and shows its current state at once.
    /// </summary>
    private void OnEnable()
    {
        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] OnEnable");

        TrySubscribe();
        RefreshInstantIfNeeded();
    }

    /// <summary>
    /// Removes the handlers so the manager no longer calls into a disabled presenter.
    /// </summary>
    private void OnDisable()
    {
        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] OnDisable");

        Unsubscribe();
    }
    /// <summary>
    /// Acts as a fallback to the events: it detects a changed manager, then start and end edges,
    /// then refreshes every frame while a combat is running and the reveal is unlocked.
    /// </summary>
    private void Update()
    {
        var cm = CombatManager.Instance;

        // Also fires when the instance becomes null. In that case TrySubscribe leaves
        // subscribedCombatManager null, so this branch does not repeat on the next frame.
        if (cm != subscribedCombatManager)
        {
            if (verboseLogs)
                Debug.Log("[CombatWorldUIPresenter] CombatManager instance changed. Re-subscribing.");

            Unsubscribe();
            TrySubscribe();
            RefreshInstantIfNeeded();
        }

        // FALLBACK: em cenas sem injeção perfeita do Inspector, o Presenter
        // acaba sendo configurado depois do Awake/OnEnable. Aqui o próprio
        // Presenter passa a ser a fonte de verdade visual do combate.
        if (cm == null || uiRoot == null)
            return;

        bool inCombatNow = cm.IsInCombat();

        // Start edge. If the reveal is still locked, nothing is shown, yet lastKnownInCombat still
        // becomes true below. The later reveal is then picked up by the steady-state branch,
        // because hasInitializedFromCombat is still false.
        if (inCombatNow && !lastKnownInCombat)
        {
            if(CombatManager.Instance != null && CombatManager.Instance.IsWorldUIRevealUnlocked())
            {
                if (verboseLogs)
                    Debug.Log("[CombatWorldUIPresenter] Detected combat start from Update polling.");

                uiRoot.ShowAnimated(instant: false);
                RefreshAll(instant: false, force: true);
                hasInitializedFromCombat = true;
            }
            
        }
        else if (!inCombatNow && lastKnownInCombat)
        {
            if (verboseLogs)
                Debug.Log("[CombatWorldUIPresenter] Detected combat end from Update polling.");

            // End edge. Hiding does not depend on the reveal lock, and the cache reset makes the
            // next combat's first refresh push every value.
            uiRoot.HideAnimated(instant: false);
            ResetCache();
            hasInitializedFromCombat = false;
        }
        else if (inCombatNow && CombatManager.Instance != null && CombatManager.Instance.IsWorldUIRevealUnlocked())
        {
            // Steady state. On the first unlocked frame after a locked start, this shows the
            // display and forces a full refresh. After that, each frame runs a non-forced refresh
            // that sends only changed values.
            if (!hasInitializedFromCombat)
            {
                uiRoot.ShowAnimated(instant: false);
            }

            RefreshAll(instant: false, force: !hasInitializedFromCombat);
            hasInitializedFromCombat = true;
        }

        // Recorded after every branch, including when the reveal is locked, so edges are only ever
        // detected once.
        lastKnownInCombat = inCombatNow;
    }

    /// <summary>
    /// Does nothing when there is no manager or when it is already subscribed to this same
    /// instance, which keeps handlers from being added twice. Turn changes and hand changes share
    /// one handler.
    /// </summary>
    private void TrySubscribe()
    {
        CombatManager cm = CombatManager.Instance;

        if (cm == null)
        {
            if (verboseLogs)
                Debug.LogWarning("[CombatWorldUIPresenter] TrySubscribe -> CombatManager.Instance is NULL");

            return;
        }

        if (subscribedCombatManager == cm)
            return;

        subscribedCombatManager = cm;

        cm.OnCombatStarted += OnCombatStarted;
        cm.OnCombatEnded += OnCombatEnded;
        cm.OnTurnChanged += OnStateChanged;
        cm.OnHandChanged += OnStateChanged;
        cm.OnEnemyActionAnnounced += OnEnemyActionAnnounced;

        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] Subscribed to CombatManager events.");
    }

    /// <summary>
    /// Removes the handlers from the stored instance rather than from the current Instance, so a
    /// manager that has been replaced loses its handlers too.
    /// </summary>
    private void Unsubscribe()
    {
        if (subscribedCombatManager == null)
            return;

        subscribedCombatManager.OnCombatStarted -= OnCombatStarted;
        subscribedCombatManager.OnCombatEnded -= OnCombatEnded;
        subscribedCombatManager.OnTurnChanged -= OnStateChanged;
        subscribedCombatManager.OnHandChanged -= OnStateChanged;
        subscribedCombatManager.OnEnemyActionAnnounced -= OnEnemyActionAnnounced;

        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] Unsubscribed from CombatManager events.");

        subscribedCombatManager = null;
    }

    /// <summary>
    /// Enabling mid-combat shows the display instantly and forces a full refresh, so nothing slides
    /// in from the hidden pose. While the reveal is locked, the Update polling shows it later.
    /// </summary>
    private void RefreshInstantIfNeeded()
    {
        CombatManager cm = CombatManager.Instance;

        if (cm != null && cm.IsInCombat() && cm.IsWorldUIRevealUnlocked())
        {
            if (verboseLogs)
                Debug.Log("[CombatWorldUIPresenter] RefreshInstantIfNeeded -> already in combat");

            uiRoot?.ShowAnimated(instant: true);
            RefreshAll(instant: true, force: true);

            // Setting both flags keeps the next Update from seeing a start edge and re-running the
            // animated show.
            hasInitializedFromCombat = true;
            lastKnownInCombat = true;
        }
    }

    /// <summary>
    /// While the reveal is locked it returns without touching the flags, and the Update polling
    /// shows the display once the reveal unlocks. If no manager instance exists, the lock check is
    /// skipped.
    /// </summary>
    private void OnCombatStarted()
    {
        if (CombatManager.Instance != null && !CombatManager.Instance.IsWorldUIRevealUnlocked())
        {
            if (verboseLogs)
                Debug.Log("[CombatWorldUIPresenter] OnCombatStarted ignored: reveal still locked.");
            return;
        }

        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] EVENT -> OnCombatStarted");

        uiRoot?.ShowAnimated(instant: false);
        RefreshAll(instant: false, force: true);

        // Both flags are set so the polling does not treat this combat as a new start.
        hasInitializedFromCombat = true;
        lastKnownInCombat = true;
    }

    /// <summary>
    /// Hides the display even when it was never revealed. The flags are cleared so the next combat
    /// start is detected again.
    /// </summary>
    private void OnCombatEnded()
    {
        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] EVENT -> OnCombatEnded");

        uiRoot?.HideAnimated(instant: false);
        ResetCache();

        hasInitializedFromCombat = false;
        lastKnownInCombat = false;
    }

    /// <summary>
    /// A non-forced refresh that sends only the bars and rows whose values changed.
    /// </summary>
    private void OnStateChanged()
    {
        if (verboseLogs)
            Debug.Log("[CombatWorldUIPresenter] EVENT -> OnStateChanged");

        RefreshAll(instant: false, force: false);
    }

    /// <summary>
    /// The action name is only logged; the refresh reads all state directly from the managers.
    /// </summary>
    private void OnEnemyActionAnnounced(string actionName)
    {
        if (verboseLogs)
            Debug.Log($"[CombatWorldUIPresenter] EVENT -> OnEnemyActionAnnounced: {actionName}");

        RefreshAll(instant: false, force: false);
    }

    /// <summary>
    /// With force set, every bar and row is sent whatever the cache holds; instant is passed
    /// through to each bar and row. It does nothing outside combat or when the manager is missing.
    /// </summary>
    private void RefreshAll(bool instant, bool force)
    {
        CombatManager cm = CombatManager.Instance;
        PlayerStats ps = PlayerStats.Instance;
        EnemyUnit enemy = cm != null ? cm.GetCurrentEnemy() : null;

        if (uiRoot == null)
        {
            Debug.LogError("[CombatWorldUIPresenter] uiRoot is NULL");
            return;
        }

        // Se ainda não está em combate, não encosta nas barras ainda.
        if (cm == null || !cm.IsInCombat())
            return;

        // A missing PlayerStats shows as zeros rather than stopping the refresh.
        int playerHp = ps != null ? ps.health : 0;
        int playerMaxHp = ps != null ? ps.maxHealth : 0;
        int playerArmor = ps != null ? ps.armor : 0;

        int playerMana = cm.GetCurrentMana();
        // The mana maximum is never below current mana. For example, a cap of 3 with 5 mana gives
        // a bar of 5/5, not 5/3.
        int playerManaMax = Mathf.Max(cm.GetCombatManaCap(), playerMana);
        int playerDagger = cm.GetCurrentDaggerUses();
        int playerDaggerMax = cm.GetMaxDaggerUsesPerTurn();

        int enemyHp = enemy != null ? enemy.health : 0;
        int enemyMaxHp = enemy != null ? enemy.maxHealth : 0;
        int enemyArmor = enemy != null ? enemy.armor : 0;

        bool canEndTurn = cm.IsInCombat() && cm.IsPlayerTurn();
        // The dagger button needs the player's turn, a current enemy, and at least one remaining
        // dagger use.
        bool canUseDagger = cm.IsInCombat()
                            && cm.IsPlayerTurn()
                            && cm.GetCurrentEnemy() != null
                            && cm.GetCurrentDaggerUses() > 0;

        // --------------------------------------------------------------
        // Bars: só atualiza quando algum valor realmente mudou
        // --------------------------------------------------------------
        if (force || playerHp != cachedPlayerHp || playerMaxHp != cachedPlayerMaxHp)
        {
            uiRoot.playerHealthBar?.SetState(playerHp, playerMaxHp, instant);
        }

        if (force || playerMana != cachedPlayerMana || playerManaMax != cachedPlayerManaMax)
        {
            uiRoot.playerManaBar?.SetState(playerMana, playerManaMax, instant);
        }

        if (force || playerArmor != cachedPlayerArmor)
        {
            // Armor is passed as both value and maximum, so the bar is always full at its own
            // size; for example, armor 4 shows as 4/4.
            uiRoot.playerArmorBar?.SetState(playerArmor, playerArmor, instant);
        }

        if (force || playerDagger != cachedPlayerDagger || playerDaggerMax != cachedPlayerDaggerMax)
        {
            uiRoot.playerDaggerBar?.SetState(playerDagger, playerDaggerMax, instant);
        }

        if (force || enemyHp != cachedEnemyHp || enemyMaxHp != cachedEnemyMaxHp)
        {
            uiRoot.enemyHealthBar?.SetState(enemyHp, enemyMaxHp, instant);
        }

        if (force || enemyArmor != cachedEnemyArmor)
        {
            uiRoot.enemyArmorBar?.SetState(enemyArmor, enemyArmor, instant);
        }

        // The buttons are set on every call, whether or not anything changed, because their state
        // is not cached.
        if (uiRoot.endTurnButton != null)
            uiRoot.endTurnButton.SetInteractable(canEndTurn);

        if (uiRoot.daggerButton != null)
            uiRoot.daggerButton.SetInteractable(canUseDagger);

        // --------------------------------------------------------------
        // Traits: monta tokens e só envia se mudou
        // --------------------------------------------------------------
        List<WorldCombatTraitData> playerTokens = BuildPlayerTokens(ps, cm);
        // Tokens and signatures are built on every call. A row only receives them when forced or
        // when its signature differs from the last one it was sent.
        List<WorldCombatTraitData> enemyTokens = BuildEnemyTokens(enemy);

        string playerTraitsSig = BuildTraitSignature(playerTokens);
        string enemyTraitsSig = BuildTraitSignature(enemyTokens);

        // A signature is cached only when it is actually sent, so a missing row keeps its old
        // cached signature.
        if (uiRoot.playerTraitsRow != null)
        {
            if (force || playerTraitsSig != cachedPlayerTraitsSignature)
            {
                uiRoot.playerTraitsRow.SetTokens(playerTokens, instant);
                cachedPlayerTraitsSignature = playerTraitsSig;
            }
        }

        if (uiRoot.enemyTraitsRow != null)
        {
            if (force || enemyTraitsSig != cachedEnemyTraitsSignature)
            {
                uiRoot.enemyTraitsRow.SetTokens(enemyTokens, instant);
                cachedEnemyTraitsSignature = enemyTraitsSig;
            }
        }

        // The caches update even for bars that are unassigned, so a bar assigned later will not
        // receive an update until a value changes or a refresh is forced.
        cachedPlayerHp = playerHp;
        cachedPlayerMaxHp = playerMaxHp;
        cachedPlayerMana = playerMana;
        cachedPlayerManaMax = playerManaMax;
        cachedPlayerArmor = playerArmor;
        cachedPlayerDagger = playerDagger;
        cachedPlayerDaggerMax = playerDaggerMax;

        cachedEnemyHp = enemyHp;
        cachedEnemyMaxHp = enemyMaxHp;
        cachedEnemyArmor = enemyArmor;
    }

    /// <summary>
    /// Puts every cache back to its sentinel so that all values count as changed. It runs at combat
    /// end.
    /// </summary>
    private void ResetCache()
    {
        cachedPlayerHp = int.MinValue;
        cachedPlayerMaxHp = int.MinValue;
        cachedPlayerMana = int.MinValue;
        cachedPlayerManaMax = int.MinValue;
        cachedPlayerArmor = int.MinValue;
        cachedPlayerDagger = int.MinValue;
        cachedPlayerDaggerMax = int.MinValue;

        cachedEnemyHp = int.MinValue;
        cachedEnemyMaxHp = int.MinValue;
        cachedEnemyArmor = int.MinValue;

        cachedPlayerTraitsSignature = "";
        cachedEnemyTraitsSignature = "";
    }
    /// <summary>
    /// Tokens are added in a fixed order: status effects, then vulnerabilities, then CombatManager
    /// timed effects. Reordering them changes the signature and causes a resend.
    /// </summary>
    private List<WorldCombatTraitData> BuildPlayerTokens(PlayerStats ps, CombatManager cm)
    {
        List<WorldCombatTraitData> result = new List<WorldCombatTraitData>();

        // Effects in PlayerStats / CharacterStats runtime stack
        if (ps != null)
        {
            foreach (StatusEffectInstance instance in ps.ActiveEffects)
            {
                if (instance == null || instance.Effect == null)
                    continue;

                // The key comes from the effect type, lowercased, so two instances of the same
                // type share a key.
                string effectKey = "status:" + instance.Effect.type.ToString().ToLowerInvariant();

                result.Add(new WorldCombatTraitData(
                    WorldCombatTraitKind.StatusEffect,
                    effectKey,
                    instance.Effect.displayName,
                    BuildStatusDescription(instance.RemainingTurns, instance.Magnitude)
                ));
            }

            // Player vulnerabilities
            foreach (PlayerDamageVulnerabilityInstance v in ps.ActiveVulnerabilities)
            {
                // Skips entries that are null, that have no damage type, or that have expired.
                if (v == null || v.damageType == DamageType.None || v.IsExpired)
                    continue;

                string typeName = GetDamageTypeDisplayName(v.damageType);
                // The key uses the enum name, not the display name; for example, DamageType.Fire
                // gives "vuln:fire".
                string key = $"vuln:{DamageTypeKey(v.damageType)}";

                result.Add(new WorldCombatTraitData(
                    WorldCombatTraitKind.Vulnerability,
                    key,
                    (tooltipText != null) ? tooltipText.BuildVulnerabilityTitle(typeName) : $"{typeName} Weakness",
                    (tooltipText != null) ? tooltipText.BuildVulnerabilityDescription(typeName) : $"Takes increased {typeName.ToLowerInvariant()} damage."
                ));
            }
        }

        // Timed combat effects managed by CombatManager
        if (cm != null)
        {
            // Timed effects are owned by CombatManager rather than PlayerStats, and their keys get
            // their own "timed:" prefix.
            foreach (CombatTimedEffect timed in cm.PlayerTimedEffects)
            {
                if (timed == null)
                    continue;

                string key = "timed:" + SanitizeKey(timed.id);

                result.Add(new WorldCombatTraitData(
                    WorldCombatTraitKind.StatusEffect,
                    key,
                    timed.displayName,
                    BuildStatusDescription(timed.remainingTurns, timed.magnitude)
                ));
            }
        }

        return result;
    }

    /// <summary>
    /// A missing enemy yields an empty list, which gives an empty signature.
    /// </summary>
    private List<WorldCombatTraitData> BuildEnemyTokens(EnemyUnit enemy)
    {
        List<WorldCombatTraitData> result = new List<WorldCombatTraitData>();

        if (enemy == null)
            return result;

        // Enemy runtime effects
        foreach (StatusEffectInstance instance in enemy.ActiveEffects)
        {
            if (instance == null || instance.Effect == null)
                continue;

            string key = "status:" + instance.Effect.type.ToString().ToLowerInvariant();

            result.Add(new WorldCombatTraitData(
                WorldCombatTraitKind.StatusEffect,
                key,
                instance.Effect.displayName,
                BuildStatusDescription(instance.RemainingTurns, instance.Magnitude)
            ));
        }

        // Enemy vulnerabilities / resistances come as list<DamageType>
        if (enemy.vulnerabilities != null)
        {
            // Enemy vulnerabilities are plain damage types with no expiry, so only None is
            // filtered out.
            foreach (DamageType type in enemy.vulnerabilities)
            {
                if (type == DamageType.None)
                    continue;

                string typeName = GetDamageTypeDisplayName(type);
                string key = $"vuln:{DamageTypeKey(type)}";

                result.Add(new WorldCombatTraitData(
                    WorldCombatTraitKind.Vulnerability,
                    key,
                    (tooltipText != null) ? tooltipText.BuildVulnerabilityTitle(typeName) : $"{typeName} Weakness",
                    (tooltipText != null) ? tooltipText.BuildVulnerabilityDescription(typeName) : $"Takes increased {typeName.ToLowerInvariant()} damage."
                ));
            }
        }

        if (enemy.resistances != null)
        {
            foreach (DamageType type in enemy.resistances)
            {
                if (type == DamageType.None)
                    continue;

                string typeName = GetDamageTypeDisplayName(type);
                // The "resist:" prefix keeps a resistance key distinct from a vulnerability to the
                // same type.
                string key = $"resist:{DamageTypeKey(type)}";

                result.Add(new WorldCombatTraitData(
                    WorldCombatTraitKind.Resistance,
                    key,
                    (tooltipText != null) ? tooltipText.BuildResistanceTitle(typeName) : $"{typeName} Resistance",
                    (tooltipText != null) ? tooltipText.BuildResistanceDescription(typeName) : $"Takes reduced {typeName.ToLowerInvariant()} damage."
                ));
            }
        }

        return result;
    }
    /// <summary>
    /// Fallback example: turns 3 with power 0 gives "Turns: 3"; with power 2 it gives "Turns:
    /// 3\nPower: 2".
    /// </summary>
    private string BuildStatusDescription(int turns, int power)
    {
        if (tooltipText == null)
        {
            if (power == 0)
                return $"Turns: {turns}";

            return $"Turns: {turns}\nPower: {power}";
        }

        return tooltipText.BuildStatusDescription(turns, power);
    }

    /// <summary>
    /// Keys use the lowercased enum name, so changing the configured display names never changes a
    /// key.
    /// </summary>
    private string DamageTypeKey(DamageType type)
    {
        return type.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// Null or blank ids become "unknown". Otherwise the value is trimmed, lowercased, and has its
    /// spaces replaced, so " Iron Skin " becomes "iron_skin". Only space characters are replaced.
    /// </summary>
    private string SanitizeKey(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "unknown";

        return value.Trim().ToLowerInvariant().Replace(" ", "_");
    }

    /// <summary>
    /// A linear scan that falls back to the enum name when no entry matches or every matching
    /// entry's name is blank.
    /// </summary>
    private string GetDamageTypeDisplayName(DamageType type)
    {
        for (int i = 0; i < damageTypeDisplayNames.Count; i++)
        {
            var entry = damageTypeDisplayNames[i];
            if (entry != null &&
                entry.damageType == type &&
                !string.IsNullOrWhiteSpace(entry.displayName))
            {
                return entry.displayName;
            }
        }

        return type.ToString();
    }

    /// <summary>
    /// Each non-null entry is written as "kind|key|title|description;". Any change in text, kind or
    /// order produces a different string, and null fields count as empty.
    /// </summary>
    private string BuildTraitSignature(List<WorldCombatTraitData> data)
    {
        if (data == null || data.Count == 0)
            return "";

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < data.Count; i++)
        {
            var d = data[i];
            if (d == null) continue;

            sb.Append((int)d.kind);
            sb.Append('|');
            sb.Append(d.key ?? "");
            sb.Append('|');
            sb.Append(d.title ?? "");
            sb.Append('|');
            sb.Append(d.description ?? "");
            sb.Append(';');
        }

        return sb.ToString();
    }
}
