/*
 * Runs one turn-based card battle at a time against a single spawned enemy, as a scene-wide
 * singleton. StartCombat launches a coroutine that spawns the enemy, builds the hand, applies
 * buffs from seated cultist visitors and plays an optional cinematic intro. It then loops: a
 * player turn lasts until EndPlayerTurn clears playerTurn, after which the loop runs the enemy's
 * turn and both sides' status ticks, then starts the next player turn. Cards, dagger attacks and
 * outside callers change mana, dagger uses, timed effects and the battle report, and each change
 * fires OnTurnChanged/OnHandChanged so listeners redraw. When either side dies, EndCombat starts a
 * closing coroutine that plays the death and loot camera, hands out rewards and undoes the
 * per-battle state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatManager : MonoBehaviour
{
    /// <summary>
    /// Battle music fades in at combat start. At combat end it fades out, and either the victory or
    /// the defeat cue plays; the cue is skipped when it is unassigned.
    /// </summary>
    [Header("Audio")]
    [SerializeField] private SoundCue battleMusicCue;
    [SerializeField] private SoundCue victoryCue;
    [SerializeField] private SoundCue defeatCue;
    [SerializeField] private float battleMusicFadeInDuration = 0.8f;
    [SerializeField] private float battleMusicFadeOutDuration = 0.6f;
    /// <summary>
    /// Set in Awake by the first instance; any later duplicate destroys its whole GameObject.
    /// </summary>
    public static CombatManager Instance { get; private set; }
    /// <summary>
    /// Read-only view of the live list, so callers holding it see effects added or removed later.
    /// </summary>
    public IReadOnlyList<CombatTimedEffect> PlayerTimedEffects => playerTimedEffects;

    /// <summary>
    /// Created fresh at each combat start and filled during the battle. It is not cleared when
    /// combat ends, so it can still be read after rewards are handed out.
    /// </summary>
    public CombatBattleReport LastBattleReport { get; private set; }

    public event Action OnCombatStarted;
    public event Action OnCombatEnded;
    public event Action OnTurnChanged;
    public event Action OnHandChanged;
    /// <summary>
    /// Fires only for non-blank names passed to AnnounceEnemyAction.
    /// </summary>
    public event Action<string> OnEnemyActionAnnounced;

    /// <summary>
    /// The enemy spawns at this point's position and rotation, or at the world origin with no
    /// rotation when it is unassigned.
    /// </summary>
    [Header("References")]
    public Transform enemySpawnPoint;
    /// <summary>
    /// The player's transform is moved here at combat start. This point also becomes the battle
    /// camera point when battleCameraPoint is unassigned.
    /// </summary>
    public Transform playerCombatPoint;

    [Tooltip("Точки пролета камеры перед боем")]
    public Transform[] introCameraPoints;

    [Tooltip("Основная точка камеры во время боя")]
    public Transform battleCameraPoint;

    [Header("Loot reveal camera")]
    public Transform lootRevealCameraPoint;
    public Transform lootRevealCloseCameraPoint;

    /// <summary>
    /// Each of the two loot camera moves waits lootRevealMoveDuration. The camera then holds for
    /// lootRevealHoldDuration before the fade.
    /// </summary>
    public float lootRevealMoveDuration = 0.75f;
    public float lootRevealHoldDuration = 1.1f;

    /// <summary>
    /// When false, every lookup, show, refresh and hide of CombatUI is skipped, and the UI must
    /// react to the events alone.
    /// </summary>
    [SerializeField]
    private bool useLegacyCombatUI = false;

    /// <summary>
    /// Optional: every call on it is null-conditional, so battles run without visual effects when
    /// it is unset.
    /// </summary>
    [Header("Combat FX")]
    [SerializeField] private CombatVfxDirector combatVfxDirector;

    [Header("Camera Intro")]
    public float introPointMoveDuration = 0.65f;
    public float introPointHoldDuration = 0.7f;
    /// <summary>
    /// Used only when the cinematic intro does not play; the routine waits this long for the camera
    /// move to the battle point.
    /// </summary>
    public float moveToBattlePointDuration = 0.7f;

    /// <summary>
    /// The fade-out and postFadeDelay run only after a win; the fade back in always uses 0.6
    /// seconds.
    /// </summary>
    [Header("Fade to rewards")]
    public float fadeOutDuration = 0.7f;
    public float postFadeDelay = 0.05f;

    /// <summary>
    /// Base of the per-turn mana refill; cultist bonus mana is added on top in GetCombatManaCap.
    /// </summary>
    [Header("Mana")]
    public int playerMaxMana = 3;

    /// <summary>
    /// Each stab passes startingDaggerDamage through ModifyDaggerDamage.
    /// </summary>
    [Header("Dagger")]
    public int startingDaggerDamage = 1;
    public int baseDaggerUsesPerTurn = 1;

    /// <summary>
    /// turnStartPause is waited before the first player turn and before each enemy phase,
    /// turnEndPause before each later player turn, and enemyActionPause after the enemy acts.
    /// </summary>
    [Header("Timing")]
    public float turnStartPause = 0.18f;
    public float turnEndPause = 0.18f;
    public float enemyActionPause = 0.35f;

    /// <summary>
    /// Passed to CameraController by NotifyPlayerDamaged and NotifyEnemyDamaged.
    /// </summary>
    [Header("Camera Shake")]
    public float playerDamageShakeDuration = 0.14f;
    public float playerDamageShakePosAmplitude = 0.055f;
    public float playerDamageShakeRotAmplitude = 1.4f;

    public float enemyDamageShakeDuration = 0.1f;
    public float enemyDamageShakePosAmplitude = 0.035f;
    public float enemyDamageShakeRotAmplitude = 0.9f;

    /// <summary>
    /// Added to spell damage until the enemy turn begins; then it and its status are cleared.
    /// </summary>
    private int bonusSpellDamageThisTurn = 0;
    /// <summary>
    /// Added to the refill of the next player turn, then zeroed there.
    /// </summary>
    private int bonusManaNextTurn = 0;

    /// <summary>
    /// Rebuilt from the prepared cards each combat. TryPlayCard does not remove a played card; only
    /// its usesRemaining drops.
    /// </summary>
    private readonly List<CardRuntime> playerHand = new List<CardRuntime>();

    /// <summary>
    /// Set by SpawnEnemy and set back to null at the very end of EndCombatRoutine.
    /// </summary>
    private EnemyUnit currentEnemy;

    private int currentMana;
    private int currentDaggerUses;

    /// <summary>
    /// isEndingCombat stays true for the whole closing coroutine, so StartCombat and player actions
    /// are refused until it finishes.
    /// </summary>
    private bool playerTurn;
    private bool inCombat;
    private bool isEndingCombat;

    /// <summary>
    /// Cultist buff totals, rebuilt from scratch each combat by ApplyCultistBattleBuffs. Flat
    /// values add up and multipliers multiply together.
    /// </summary>
    private int cultistBonusMana;
    private int cultistBonusMaxHealth;
    private int cultistBonusSpellFlat;
    private float cultistSpellDamageMultiplier = 1f;
    private int cultistBonusDaggerDamage;
    private float cultistDaggerDamageMultiplier = 1f;
    private readonly List<CombatTimedEffect> playerTimedEffects = new List<CombatTimedEffect>();
    /// <summary>
    /// Extra dagger uses per turn gained during this combat; reset at both start and end.
    /// </summary>
    private int combatBonusDaggerUsesPerTurn = 0;
    /// <summary>
    /// Max health read just before the cultist health bonus is added; it is put back when the
    /// combat closes.
    /// </summary>
    private int basePlayerMaxHealthBeforeCultistBuffs;

    /// <summary>
    /// Used as remainingTurns for the cultist statuses. Those statuses are removed by id at combat
    /// start and end.
    /// </summary>
    private const int CultistStatusDuration = 9999;
    private const string CultistManaStatusId = "cultist_bonus_mana";
    private const string CultistHealthStatusId = "cultist_bonus_health";
    private const string CultistSpellStatusId = "cultist_bonus_spell";
    private const string CultistDaggerStatusId = "cultist_bonus_dagger";

    [Header("Intro / battle state")]
    [SerializeField] private bool useCinematicCombatIntro = true;
    [Header("Intro Director")]
    [SerializeField] private CombatIntroDirector combatIntroDirector;
    /// <summary>
    /// False during the intro and after combat. While combat is on and this is false,
    /// NotifyStatsChanged sends nothing.
    /// </summary>
    private bool worldUIRevealUnlocked = false;

    public bool IsWorldUIRevealUnlocked()
    {
        return worldUIRevealUnlocked;
    }
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Polls for death on every frame while combat runs. A death in the middle of the player's turn
    /// therefore ends the battle without waiting for the turn loop to notice.
    /// </summary>
    private void Update()
    {
        if (!inCombat || isEndingCombat)
            return;

        if (PlayerStats.Instance != null)
        {
            if (PlayerStats.Instance.IsDead || (currentEnemy != null && currentEnemy.IsDead))
            {
                EndCombat();
            }
        }
    }

    /// <summary>
    /// Refused with a warning while a battle runs or is still closing; otherwise all setup happens
    /// in the coroutine. A null prefab gives a dummy enemy, and null cards give an empty hand.
    /// </summary>
    public void StartCombat(
        GameObject enemyPrefab,
        IEnumerable<SpellCardData> preparedCards)
    {
        if (inCombat || isEndingCombat)
        {
            Debug.LogWarning("[CombatManager] Already in combat.");
            return;
        }

        StartCoroutine(
            StartCombatRoutine(
                enemyPrefab,
                preparedCards
            )
        );
    }

    /// <summary>
    /// Spends at most what is left and returns the amount actually taken: asking for 5 with 3 mana
    /// takes 3 and returns 3. Zero or negative requests, and calls outside combat, return 0 without
    /// firing events.
    /// </summary>
    public int SpendMana(int amount)
    {
        if (!inCombat || amount <= 0) return 0;

        int spendAmount = Mathf.Clamp(amount, 0, currentMana);
        currentMana -= spendAmount;

        OnTurnChanged?.Invoke();
        OnHandChanged?.Invoke();
        ForceRefreshCombatUI();

        return spendAmount;
    }

    private void PlayCombatEndAudio(bool playerWon)
    {
        if (AudioManager.Instance == null)
        {
            Debug.LogWarning("[CombatManager] AudioManager.Instance is null. Cannot play combat end audio.");
            return;
        }

        AudioManager.Instance.StopMusic(battleMusicFadeOutDuration);

        SoundCue cueToPlay = playerWon ? victoryCue : defeatCue;
        if (cueToPlay != null)
        {
            AudioManager.Instance.PlayCue(cueToPlay);
        }
    }

    private void PlayBattleMusic()
    {
        if (AudioManager.Instance == null)
        {
            Debug.LogWarning("[CombatManager] AudioManager.Instance is null. Cannot play battle music.");
            return;
        }

        if (battleMusicCue == null)
        {
            Debug.LogWarning("[CombatManager] battleMusicCue is not assigned.");
            return;
        }

        AudioManager.Instance.PlayMusic(battleMusicCue, battleMusicFadeInDuration);
    }
    /// <summary>
    /// Returns how much was spent. This is 0 when mana is already empty, since SpendMana ignores
    /// zero requests.
    /// </summary>
    public int SpendAllCurrentMana()
    {
        return SpendMana(currentMana);
    }

    /// <summary>
    /// Resets turn state, spawns the enemy and builds the hand before any waiting, so the battle is
    /// complete when the intro begins. The report is built after SpawnEnemy so it can copy the
    /// enemy's name, level and tags.
    /// </summary>
    private IEnumerator StartCombatRoutine(
    GameObject enemyPrefab,
    IEnumerable<SpellCardData> preparedCards)
    {
        worldUIRevealUnlocked = false;
        inCombat = true;
        isEndingCombat = false;
        playerTurn = false;
        combatBonusDaggerUsesPerTurn = 0;

        currentMana = 0;
        currentDaggerUses = 0;
        worldUIRevealUnlocked = false;

        // Cultist statuses left from an earlier battle are dropped without notification;
        // ApplyCultistBattleBuffs below adds the current ones.
        ClearCultistTimedEffectsSilent();

        PlayBattleMusic();
        combatVfxDirector?.BeginCombatAmbience();

        SpawnEnemy(enemyPrefab);
        // With the cinematic intro the enemy is hidden here, and this routine never reactivates it
        // itself.
        if (currentEnemy != null && useCinematicCombatIntro && combatIntroDirector != null)
        {
            currentEnemy.gameObject.SetActive(false);
        }

        BuildHand(preparedCards);

        // Without PlayerStats, a runtime one is created with 10 health. The next line reads
        // PlayerStats.Instance without a null check.
        if (PlayerStats.Instance == null)
        {
            GameObject statsGo = new GameObject("PlayerStats_Runtime");
            PlayerStats stats = statsGo.AddComponent<PlayerStats>();
            stats.maxHealth = 10;
            stats.health = 10;
        }

        PlayerStats.Instance.ResetForCombat();
        // Runs after ResetForCombat, so the saved base max health and the health bonus apply to
        // the reset values.
        ApplyCultistBattleBuffs();

        if (playerCombatPoint != null)
        {
            Transform playerTransform = GetPlayerTransform();
            if (playerTransform != null)
                playerTransform.position = playerCombatPoint.position;
        }

        // Tags are copied into a new list, so later changes to the enemy's list do not reach the
        // report.
        LastBattleReport = new CombatBattleReport
        {
            enemyName = currentEnemy != null ? currentEnemy.enemyName : "Unknown",
            enemyLevel = currentEnemy != null ? currentEnemy.level : 0,
            enemyTags = currentEnemy != null ? new List<string>(currentEnemy.tags) : new List<string>(),
            playerWon = false
        };

        Transform combatCameraPoint = battleCameraPoint != null ? battleCameraPoint : playerCombatPoint;

        // Passed to the player combat state as its open and close UI callbacks; both act only on
        // the legacy CombatUI.
        Action onOpenedUI = () =>
        {
            EnsureCombatUIActive();
        };

        Action onClosedUI = () =>
        {
            if (!useLegacyCombatUI)
                return;

            CombatUI[] uis = Resources.FindObjectsOfTypeAll<CombatUI>();
            if (uis != null && uis.Length > 0)
                uis[0].Hide();
        };

        // When a player state machine exists, an intro state is pushed now and swapped for the
        // combat state once the camera reaches the battle point.
        PlayerStateMachine psm = FindFirstObjectByType<PlayerStateMachine>();
        PlayerCombatIntroState introState = null;
        if (psm != null)
        {
            introState = new PlayerCombatIntroState(psm);
            psm.PushState(introState);
        }

        if (useCinematicCombatIntro && combatIntroDirector != null)
        {
            // The callback runs after the intro finishes. It unlocks the world UI before calling
            // NotifyStatsChanged, which would otherwise drop that call.
            yield return combatIntroDirector.PlayIntroRoutine(
                currentEnemy,
                combatCameraPoint,
                null,
                () =>
                {
                    worldUIRevealUnlocked = true;

                    if (psm != null)
                    {
                        PlayerCombatState combatState = new PlayerCombatState(
                            psm,
                            combatCameraPoint,
                            0.01f,
                            onOpenedUI,
                            onClosedUI
                        );
                        psm.SwitchState(combatState);
                    }
                    else
                    {
                        onOpenedUI?.Invoke();
                    }

                    NotifyStatsChanged();
                }
            );
        }
        else
        {
            // If the camera controller or the point is missing, there is no wait at all.
            if (CameraController.Instance != null && combatCameraPoint != null)
            {
                CameraController.Instance.MoveToBattlePoint(combatCameraPoint, moveToBattlePointDuration);
                yield return new WaitForSeconds(moveToBattlePointDuration);
            }

            worldUIRevealUnlocked = true;

            if (psm != null)
            {
                PlayerCombatState combatState = new PlayerCombatState(
                    psm,
                    combatCameraPoint,
                    0.01f,
                    onOpenedUI,
                    onClosedUI
                );
                psm.SwitchState(combatState);
            }
            else
            {
                onOpenedUI?.Invoke();
            }

            NotifyStatsChanged();
        }

        // These events fire after the intro, so listeners see the spawned enemy, the full hand and
        // the buffs.
        OnCombatStarted?.Invoke();
        OnHandChanged?.Invoke();
        OnTurnChanged?.Invoke();
        ForceRefreshCombatUI();

        // One frame passes, then turnStartPause, before the first player turn. Another frame
        // passes before the UI is refreshed again.
        yield return null;
        yield return new WaitForSeconds(turnStartPause);
        BeginPlayerTurn();
        yield return null;
        ForceRefreshCombatUI();

        // While playerTurn is true, the loop just waits one frame per pass. EndPlayerTurn clears
        // it, and the next pass runs the enemy phase: enemy status ticks, the enemy's action, then
        // player status ticks.
        while (inCombat &&
               !isEndingCombat &&
               PlayerStats.Instance != null &&
               !PlayerStats.Instance.IsDead &&
               currentEnemy != null &&
               !currentEnemy.IsDead)
        {
            if (playerTurn)
            {
                yield return null;
                continue;
            }

            yield return new WaitForSeconds(turnStartPause);

            if (currentEnemy != null && !currentEnemy.IsDead)
                currentEnemy.ProcessEndOfTurnEffects();

            yield return new WaitForSeconds(0.15f);

            if (currentEnemy != null && !currentEnemy.IsDead)
                currentEnemy.TakeTurn();

            yield return new WaitForSeconds(enemyActionPause);

            PlayerStats.Instance?.ProcessEndOfTurnEffects();

            // Status ticks or the enemy action may have killed someone, so the next player turn
            // starts only if both sides still live. Otherwise the loop condition fails and
            // EndCombat runs.
            if (inCombat &&
                !isEndingCombat &&
                PlayerStats.Instance != null &&
                !PlayerStats.Instance.IsDead &&
                currentEnemy != null &&
                !currentEnemy.IsDead)
            {
                yield return new WaitForSeconds(turnEndPause);
                BeginPlayerTurn();
                yield return null;
                ForceRefreshCombatUI();
            }

            yield return null;
        }

        // Reached when either side dies or combat stops. If Update already started the closing
        // coroutine, EndCombat returns at once.
        EndCombat();
    }

    /// <summary>
    /// Any prefab can become an enemy: a missing EnemyUnit is added and set up as a dummy, and a
    /// null prefab yields an empty dummy object.
    /// </summary>
    private void SpawnEnemy(GameObject enemyPrefab)
    {
        GameObject enemyObj;

        if (enemyPrefab != null)
        {
            Vector3 spawnPos = enemySpawnPoint != null ? enemySpawnPoint.position : Vector3.zero;
            Quaternion spawnRot = enemySpawnPoint != null ? enemySpawnPoint.rotation : Quaternion.identity;

            enemyObj = Instantiate(enemyPrefab, spawnPos, spawnRot);
        }
        else
        {
            enemyObj = new GameObject("Combat_DummyEnemy");
            enemyObj.transform.position = enemySpawnPoint != null ? enemySpawnPoint.position : Vector3.zero;
        }

        currentEnemy = enemyObj.GetComponent<EnemyUnit>();
        if (currentEnemy == null)
        {
            currentEnemy = enemyObj.AddComponent<EnemyUnit>();
            currentEnemy.InitializeAsDummy();
        }

        // Если в префабе нет видимой модельки, добавим простой куб-заглушку
        bool hasRenderer =
            enemyObj.GetComponentInChildren<Renderer>() != null ||
            enemyObj.GetComponentInChildren<SpriteRenderer>() != null;

        // The cube is a child at 0.8 scale, so it moves with the enemy object and is destroyed
        // with it.
        if (!hasRenderer)
        {
            GameObject visual = GameObject.CreatePrimitive(PrimitiveType.Cube);
            visual.name = "DebugVisual";
            visual.transform.SetParent(enemyObj.transform, false);
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localScale = Vector3.one * 0.8f;
        }
    }

    /// <summary>
    /// Null entries are skipped, so the hand can be shorter than the prepared list.
    /// </summary>
    private void BuildHand(IEnumerable<SpellCardData> preparedCards)
    {
        playerHand.Clear();

        if (preparedCards == null)
            return;

        foreach (SpellCardData card in preparedCards)
        {
            if (card == null) continue;
            playerHand.Add(new CardRuntime(card));
        }
    }

    /// <summary>
    /// Mana is refilled, not added to. With playerMaxMana 3, cultist bonus 1 and 2 queued bonus
    /// mana, the turn starts at 6 whatever was left over, and the queued bonus and its status are
    /// cleared. Dagger uses reset to the per-turn max the same way.
    /// </summary>
    private void BeginPlayerTurn()
    {
        playerTurn = true;

        currentMana = GetCombatManaCap() + bonusManaNextTurn;
        currentDaggerUses = GetMaxDaggerUsesPerTurn();
        bonusManaNextTurn = 0;
        RemovePlayerTimedEffect("bonus_mana_next_turn");

        // turnsTaken counts player turns, the first one included.
        if (LastBattleReport != null)
            LastBattleReport.turnsTaken++;

        OnTurnChanged?.Invoke();
        OnHandChanged?.Invoke();
        ForceRefreshCombatUI();

        Debug.Log($"[CombatManager] BeginPlayerTurn -> playerTurn={playerTurn}, mana={currentMana}, dagger={currentDaggerUses}, turnsTaken={LastBattleReport?.turnsTaken ?? 0}");
    }

    /// <summary>
    /// Only flips the flag and clears this turn's spell bonus. The loop in StartCombatRoutine runs
    /// the enemy's actions once it sees playerTurn false.
    /// </summary>
    private void BeginEnemyTurn()
    {
        playerTurn = false;
        bonusSpellDamageThisTurn = 0;
        RemovePlayerTimedEffect("spell_damage_this_turn");

        OnTurnChanged?.Invoke();
        OnHandChanged?.Invoke();
        ForceRefreshCombatUI();

        Debug.Log("[CombatManager] BeginEnemyTurn -> playerTurn=false");
    }
    public void AddPlayerTimedEffect(string id, string displayName, Sprite icon, int remainingTurns, int magnitude = 0)
    {
        AddPlayerTimedEffectInternal(id, displayName, icon, remainingTurns, magnitude, true);
    }

    public void RemovePlayerTimedEffect(string id)
    {
        RemovePlayerTimedEffectInternal(id, true);
    }

    /// <summary>
    /// Works as an upsert keyed by id. An effect with the same id is overwritten in place and keeps
    /// its list position instead of being added twice. Blank ids are ignored.
    /// </summary>
    private void AddPlayerTimedEffectInternal(string id, string displayName, Sprite icon, int remainingTurns, int magnitude, bool notify)
    {
        if (string.IsNullOrWhiteSpace(id))
            return;

        CombatTimedEffect existing = playerTimedEffects.Find(x => x.id == id);
        if (existing != null)
        {
            existing.displayName = displayName;
            existing.icon = icon;
            existing.remainingTurns = remainingTurns;
            existing.magnitude = magnitude;
        }
        else
        {
            playerTimedEffects.Add(new CombatTimedEffect(id, displayName, icon, remainingTurns, magnitude));
        }

        if (notify)
            NotifyStatsChanged();
    }

    /// <summary>
    /// Removes every entry with the id; a missing id does nothing apart from the optional
    /// notification.
    /// </summary>
    private void RemovePlayerTimedEffectInternal(string id, bool notify)
    {
        if (string.IsNullOrWhiteSpace(id))
            return;

        playerTimedEffects.RemoveAll(x => x.id == id);

        if (notify)
            NotifyStatsChanged();
    }

    /// <summary>
    /// Removal is silent, so nothing is sent to listeners during setup or teardown.
    /// </summary>
    private void ClearCultistTimedEffectsSilent()
    {
        RemovePlayerTimedEffectInternal(CultistManaStatusId, false);
        RemovePlayerTimedEffectInternal(CultistHealthStatusId, false);
        RemovePlayerTimedEffectInternal(CultistSpellStatusId, false);
        RemovePlayerTimedEffectInternal(CultistDaggerStatusId, false);
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns inactive objects, which lets a disabled CombatUI
    /// be found and switched on; only the first result is used.
    /// </summary>
    private void EnsureCombatUIActive()
    {
        if (!useLegacyCombatUI)
            return;

        CombatUI[] uis = Resources.FindObjectsOfTypeAll<CombatUI>();
        if (uis != null && uis.Length > 0)
        {
            CombatUI ui = uis[0];

            if (!ui.gameObject.activeInHierarchy)
                ui.gameObject.SetActive(true);

            ui.Refresh();
        }
    }

    /// <summary>
    /// Called after nearly every state change; does nothing when the legacy UI is off.
    /// </summary>
    private void ForceRefreshCombatUI()
    {
        if (!useLegacyCombatUI)
            return;

        CombatUI[] uis = Resources.FindObjectsOfTypeAll<CombatUI>();
        if (uis != null && uis.Length > 0 && uis[0] != null)
        {
            uis[0].Refresh();
        }
    }

    /// <summary>
    /// Tries the state machine's object first, then the input reader's, then the object tagged
    /// Player. FindWithTag throws when the tag is not defined, and the empty catch turns that into
    /// a null result.
    /// </summary>
    private Transform GetPlayerTransform()
    {
        PlayerStateMachine stateMachine = FindFirstObjectByType<PlayerStateMachine>();
        if (stateMachine != null) return stateMachine.transform;

        PlayerInputReader inputReader = FindFirstObjectByType<PlayerInputReader>();
        if (inputReader != null) return inputReader.transform;

        try
        {
            GameObject playerByTag = GameObject.FindWithTag("Player");
            if (playerByTag != null) return playerByTag.transform;
        }
        catch { }

        return null;
    }
    /// <summary>
    /// Returns a read-only wrapper over the live hand list.
    /// </summary>
    public IReadOnlyList<CardRuntime> GetPlayerHand() => playerHand.AsReadOnly();
    public int GetCurrentMana() => currentMana;
    /// <summary>
    /// Clamped at 0, so a negative playerMaxMana cannot produce a negative refill.
    /// </summary>
    public int GetCombatManaCap() => Mathf.Max(0, playerMaxMana + cultistBonusMana);
    public bool IsPlayerTurn() => playerTurn;
    public bool IsInCombat() => inCombat;
    public EnemyUnit GetCurrentEnemy() => currentEnemy;
    public int GetCurrentDaggerUses() => currentDaggerUses;
    public int GetMaxDaggerUsesPerTurn()
    {
        return Mathf.Max(0, baseDaggerUsesPerTurn + combatBonusDaggerUsesPerTurn);
    }
    /// <summary>
    /// Can push uses above the per-turn max; the extra is lost when BeginPlayerTurn resets the
    /// count.
    /// </summary>
    public void AddDaggerUsesThisTurn(int amount)
    {
        if (!inCombat || amount <= 0) return;
        currentDaggerUses += amount;
        OnTurnChanged?.Invoke();
        ForceRefreshCombatUI();
    }
    /// <summary>
    /// Accepts negative amounts. The bonus never drops below 0, and the current count is cut to the
    /// new max but never raised. Example: with base 1, bonus 1 and 2 uses left, adding -1 cuts the
    /// max and the uses to 1, while adding +1 leaves 2 uses until the next turn refills to 3.
    /// </summary>
    public void AddDaggerUsesPerTurnForCombat(int amount)
    {
        if (!inCombat || amount == 0)
            return;

        combatBonusDaggerUsesPerTurn += amount;
        if (combatBonusDaggerUsesPerTurn < 0)
            combatBonusDaggerUsesPerTurn = 0;

        currentDaggerUses = Mathf.Min(currentDaggerUses, GetMaxDaggerUsesPerTurn());

        OnTurnChanged?.Invoke();
        ForceRefreshCombatUI();
    }
    /// <summary>
    /// A usesPerBattle of 0 or less means unlimited plays. Mana is taken and report tags are
    /// recorded before the effects run, so an effect that reads or spends mana sees what is left
    /// after the cost.
    /// </summary>
    public bool TryPlayCard(CardRuntime runtime)
    {
        if (runtime == null || runtime.cardData == null) return false;
        if (!inCombat || !playerTurn || isEndingCombat) return false;
        if (runtime.cardData.manaCost > currentMana) return false;
        if (runtime.cardData.usesPerBattle > 0 && runtime.usesRemaining <= 0) return false;

        currentMana -= runtime.cardData.manaCost;

        combatVfxDirector?.OnCardPlayed(runtime.cardData.manaCost);

        ReportBattleEvent("mana_spent");
        ReportBattleEvent("card_played");
        ReportBattleEvent("card_rarity:" + runtime.cardData.rarity.ToString());
        ReportBattleEvent("card_cost:" + runtime.cardData.manaCost.ToString());
        if (runtime.cardData.isNoisy)
            ReportBattleEvent("battle_noise");

        // Effects run in list order, and each gets this manager and the card's runtime.
        foreach (CardEffectData effect in runtime.cardData.effects)
        {
            if (effect == null) continue;
            effect.Execute(this, runtime);
        }

        if (runtime.cardData.usesPerBattle > 0)
        {
            runtime.usesRemaining--;
        }

        OnTurnChanged?.Invoke();
        OnHandChanged?.Invoke();
        ForceRefreshCombatUI();
        return true;
    }

    /// <summary>
    /// Each stab costs one use and deals startingDaggerDamage through ModifyDaggerDamage: 1 base,
    /// +2 flat and a x2 multiplier give 6.
    /// </summary>
    public void PlayerDaggerAttack()
    {
        if (!inCombat || !playerTurn || isEndingCombat)
            return;

        if (currentDaggerUses <= 0)
            return;

        if (currentEnemy == null || currentEnemy.IsDead)
            return;

        currentDaggerUses--;
        int finalDagger = ModifyDaggerDamage(startingDaggerDamage);
        currentEnemy.ReceiveDamage(finalDagger);
        combatVfxDirector?.OnEnemyHit(finalDagger);
        ReportBattleEvent("player_dagger");

        OnTurnChanged?.Invoke();
        OnHandChanged?.Invoke();
        ForceRefreshCombatUI();
    }

    /// <summary>
    /// Only hands control back; the turn loop in StartCombatRoutine performs the enemy phase.
    /// </summary>
    public void EndPlayerTurn()
    {
        if (!inCombat || !playerTurn || isEndingCombat)
            return;

        BeginEnemyTurn();
        ForceRefreshCombatUI();
    }
    /// <summary>
    /// Wrappers for each side's end-of-turn ticks; the turn loop calls the same methods on
    /// PlayerStats and the enemy directly.
    /// </summary>
    private void ProcessPlayerStatusTicks()
    {
        PlayerStats.Instance?.ProcessEndOfTurnEffects();
    }

    private void ProcessEnemyStatusTicks()
    {
        currentEnemy?.ProcessEndOfTurnEffects();
    }

    /// <summary>
    /// Zero and negative amounts are ignored. The effects director gets both the hit and the
    /// running total: hits of 2 then 3 pass (2, 2) and then (3, 5). Without a report, the total is
    /// just the amount.
    /// </summary>
    public void NotifyPlayerDamaged(int amount)
    {
        if (amount <= 0)
            return;

        ReportBattleEvent("battle_blood");

        if (LastBattleReport != null)
        {
            LastBattleReport.playerHitCount++;
            LastBattleReport.damageTakenByPlayer += amount;
        }

        CameraController.Instance?.PlayShake(
            playerDamageShakeDuration,
            playerDamageShakePosAmplitude,
            playerDamageShakeRotAmplitude
        );

        combatVfxDirector?.OnPlayerDamaged(
            amount,
            LastBattleReport != null ? LastBattleReport.damageTakenByPlayer : amount
        );


        NotifyStatsChanged();
    }

    /// <summary>
    /// Ignores non-positive amounts; unlike damage, healing is not recorded in the report.
    /// </summary>
    public void NotifyPlayerHealed(int amount)
    {
        if (amount <= 0)
            return;

        combatVfxDirector?.OnPlayerHealed(amount);

        NotifyStatsChanged();
    }

    /// <summary>
    /// Enemy counterpart of NotifyPlayerDamaged: the same report, shake and notify steps with the
    /// enemy values, and the effect call gets only this hit's amount.
    /// </summary>
    public void NotifyEnemyDamaged(int amount)
    {
        if (amount <= 0)
            return;

        ReportBattleEvent("battle_blood");

        if (LastBattleReport != null)
        {
            LastBattleReport.enemyHitCount++;
            LastBattleReport.damageDealtToEnemy += amount;
        }

        CameraController.Instance?.PlayShake(
            enemyDamageShakeDuration,
            enemyDamageShakePosAmplitude,
            enemyDamageShakeRotAmplitude
        );
        combatVfxDirector?.OnEnemyHit(amount);

        NotifyStatsChanged();
    }
    public void AnnounceEnemyAction(string actionName)
    {
        if (string.IsNullOrWhiteSpace(actionName))
            return;

        OnEnemyActionAnnounced?.Invoke(actionName);
    }

    /// <summary>
    /// Counts as a win only when the enemy is dead and the player is not; a double death, or an end
    /// with both alive, counts as a loss. StartCoroutine runs the closing routine up to its first
    /// yield at once, so isEndingCombat is already true when this returns and a second call does
    /// nothing.
    /// </summary>
    private void EndCombat()
    {
        if (isEndingCombat)
            return;

        bool playerDead = PlayerStats.Instance != null && PlayerStats.Instance.IsDead;
        bool enemyDefeated = currentEnemy != null && currentEnemy.IsDead;

        if (enemyDefeated && !playerDead)
        {
            StartCoroutine(EndCombatRoutine(true));
        }
        else
        {
            StartCoroutine(EndCombatRoutine(false));
        }
    }

    /// <summary>
    /// Flags are cleared first, so Update, the turn loop and player actions stop at once. A loss
    /// skips the death sequence, loot camera and fade-out, going straight to rewards and the fade
    /// back in.
    /// </summary>
    private IEnumerator EndCombatRoutine(bool playerWon)
    {
        isEndingCombat = true;
        inCombat = false;
        playerTurn = false;
        worldUIRevealUnlocked = false;

        // Kept locally because currentEnemy is only cleared at the very end.
        EnemyUnit defeatedEnemy = currentEnemy;

        PlayCombatEndAudio(playerWon);
        combatVfxDirector?.EndCombatAmbience();

        if (LastBattleReport != null)
        {
            LastBattleReport.playerWon = playerWon;
            // A battle in which no noisy card was played gets the battle_silent tag.
            if (!LastBattleReport.events.Contains("battle_noise"))
                LastBattleReport.events.Add("battle_silent");
        }

        OnCombatEnded?.Invoke();
        ForceRefreshCombatUI();

        if (useLegacyCombatUI)
        {
            CombatUI[] ui = Resources.FindObjectsOfTypeAll<CombatUI>();
            if (ui != null && ui.Length > 0)
                ui[0].Hide();
        }

        if (playerWon && defeatedEnemy != null)
        {
            // The drop position is read before the death sequence runs, and the drops spawn only
            // after it finishes.
            Vector3 dropPosition = defeatedEnemy.GetConfiguredDropPosition();
            yield return defeatedEnemy.PlayDeathSequence();
            defeatedEnemy.SpawnConfiguredDropsAt(dropPosition);

            if (CameraController.Instance != null)
            {
                if (lootRevealCameraPoint != null)
                {
                    CameraController.Instance.MoveToPoint(
                        lootRevealCameraPoint,
                        lootRevealMoveDuration,
                        false,
                        12f,
                        0.03f
                    );
                    yield return new WaitForSeconds(lootRevealMoveDuration);
                }

                if (lootRevealCloseCameraPoint != null)
                {
                    CameraController.Instance.MoveToPoint(
                        lootRevealCloseCameraPoint,
                        lootRevealMoveDuration,
                        false,
                        12f,
                        0.03f
                    );
                    yield return new WaitForSeconds(lootRevealMoveDuration);
                }

                yield return new WaitForSeconds(lootRevealHoldDuration);
            }

            if (ScreenFader.Instance != null)
            {
                yield return ScreenFader.Instance.FadeOutRoutine(fadeOutDuration);
                yield return new WaitForSeconds(postFadeDelay);
            }
        }

        // Rewards are given after losses too, with playerWon telling which result it was.
        if (RewardSystem.Instance != null)
        {
            RewardSystem.Instance.DistributeRewards(playerWon, defeatedEnemy);
        }

        // The fade back in runs after either result, even when there was no fade-out.
        if (ScreenFader.Instance != null)
        {
            yield return ScreenFader.Instance.FadeInRoutine(0.6f);
        }

        if (defeatedEnemy != null)
            Destroy(defeatedEnemy.gameObject, 0.05f);

        // Undoes the cultist health bonus: max health returns to the saved base and health is cut
        // to fit, so 11 of 13 becomes 10 of 10.
        if (PlayerStats.Instance != null)
        {
            PlayerStats.Instance.maxHealth = basePlayerMaxHealthBeforeCultistBuffs;
            PlayerStats.Instance.health = Mathf.Min(
                PlayerStats.Instance.health,
                PlayerStats.Instance.maxHealth
            );
        }

        ClearCultistTimedEffectsSilent();

        currentEnemy = null;
        currentMana = 0;
        currentDaggerUses = 0;
        combatBonusDaggerUsesPerTurn = 0;
        // Cleared only after all the waits, so a new combat cannot start while the closing
        // coroutine still runs.
        isEndingCombat = false;
        bonusSpellDamageThisTurn = 0;
        bonusManaNextTurn = 0;
        // Clears all timed effects, cultist and others alike, without notification.
        playerTimedEffects.Clear();

        ForceRefreshCombatUI();
        worldUIRevealUnlocked = false;
    }
    /// <summary>
    /// Tags are appended even when repeated, so a tag's count in events tells how often it
    /// happened. Calls are dropped before the first combat, when no report exists, or when the tag
    /// is blank.
    /// </summary>
    public void ReportBattleEvent(string tag)
    {
        if (LastBattleReport == null || string.IsNullOrWhiteSpace(tag))
            return;

        LastBattleReport.events.Add(tag);
    }
    /// <summary>
    /// Flat bonuses are added before the multiplier, and the result is rounded and floored at 0.
    /// Base 4 with +1 cultist, +2 this turn and x1.2 gives 8.4, which is returned as 8.
    /// </summary>
    public int ModifySpellDamage(int baseDamage)
    {
        float result = (baseDamage + cultistBonusSpellFlat + bonusSpellDamageThisTurn) * cultistSpellDamageMultiplier;
        return Mathf.Max(0, Mathf.RoundToInt(result));
    }

    public int ModifyDaggerDamage(int baseDamage)
    {
        float result = (baseDamage + cultistBonusDaggerDamage) * cultistDaggerDamageMultiplier;
        return Mathf.Max(0, Mathf.RoundToInt(result));
    }
    /// <summary>
    /// Bonuses stack within a turn, and the status shows the running total, overwritten rather than
    /// duplicated on each call. Ignored outside combat or for 0; negative amounts are accepted.
    /// </summary>
    public void AddSpellDamageBonusThisTurn(int amount, Sprite icon = null, string displayName = "Spell Damage Up")
    {
        if (!inCombat || amount == 0)
            return;

        bonusSpellDamageThisTurn += amount;
        AddPlayerTimedEffect("spell_damage_this_turn", displayName, icon, 1, bonusSpellDamageThisTurn);
    }
    /// <summary>
    /// Stacks the same way as the spell bonus and is consumed at the start of the next player turn.
    /// </summary>
    public void AddBonusManaNextTurn(int amount, Sprite icon = null, string displayName = "Next Turn Mana")
    {
        if (!inCombat || amount == 0)
            return;

        bonusManaNextTurn += amount;
        AddPlayerTimedEffect("bonus_mana_next_turn", displayName, icon, 1, bonusManaNextTurn);
    }
    /// <summary>
    /// The modified amount is read before the damage lands, and the effect shown depends on it: a
    /// raw 4 that becomes 6 shows a weakness hit, 2 a resistance hit, and 4 a plain hit. Returns
    /// the modified amount, or 0 when nothing was dealt.
    /// </summary>
    public int DealDamageToEnemy(DamageInfo info)
    {
        if (currentEnemy == null || info == null || info.amount <= 0)
            return 0;

        int modifiedAmount = currentEnemy.GetModifiedDamageAmount(info);
        currentEnemy.ReceiveDamage(info);

        if (modifiedAmount > info.amount)
            combatVfxDirector?.OnEnemyWeaknessHit(modifiedAmount);
        else if (modifiedAmount < info.amount)
            combatVfxDirector?.OnEnemyResistanceHit(modifiedAmount);
        else
            combatVfxDirector?.OnEnemyHit(modifiedAmount);

        return modifiedAmount;
    }
    /// <summary>
    /// Totals reset to neutral before collecting, so buffs never carry over between battles. Health
    /// example: max 10, health 8 and bonus 3 give max 13 and health 11. Statuses are added
    /// silently, with the total as magnitude.
    /// </summary>
    private void ApplyCultistBattleBuffs()
    {
        cultistBonusMana = 0;
        cultistBonusMaxHealth = 0;
        cultistBonusSpellFlat = 0;
        cultistSpellDamageMultiplier = 1f;

        cultistBonusDaggerDamage = 0;
        cultistDaggerDamageMultiplier = 1f;

        ClearCultistTimedEffectsSilent();
        CollectCultistBattleBuffs();

        if (PlayerStats.Instance != null)
        {
            basePlayerMaxHealthBeforeCultistBuffs = PlayerStats.Instance.maxHealth;

            if (cultistBonusMaxHealth > 0)
            {
                PlayerStats.Instance.maxHealth += cultistBonusMaxHealth;
                PlayerStats.Instance.health = Mathf.Min(
                    PlayerStats.Instance.health + cultistBonusMaxHealth,
                    PlayerStats.Instance.maxHealth
                );
            }
        }
        else
        {
            basePlayerMaxHealthBeforeCultistBuffs = 0;
        }

        if (cultistBonusMana > 0)
        {
            AddPlayerTimedEffectInternal(
                CultistManaStatusId,
                $"+{cultistBonusMana} Max Mana",
                null,
                CultistStatusDuration,
                cultistBonusMana,
                false
            );
        }

        if (cultistBonusMaxHealth > 0)
        {
            AddPlayerTimedEffectInternal(
                CultistHealthStatusId,
                $"+{cultistBonusMaxHealth} Health",
                null,
                CultistStatusDuration,
                cultistBonusMaxHealth,
                false
            );
        }

        // The status shows the flat bonus when there is one, otherwise the multiplier as a
        // percentage: x1.25 gives 25 and the name x1.25 Card Damage. The multiplier is compared
        // with 1 using a small tolerance rather than exactly.
        if (cultistBonusSpellFlat != 0 || Mathf.Abs(cultistSpellDamageMultiplier - 1f) > 0.001f)
        {
            int spellStatusValue = cultistBonusSpellFlat != 0
                ? cultistBonusSpellFlat
                : Mathf.RoundToInt((cultistSpellDamageMultiplier - 1f) * 100f);

            string spellDisplayName = cultistBonusSpellFlat != 0
                ? $"+{cultistBonusSpellFlat} Card Damage"
                : $"x{cultistSpellDamageMultiplier:0.##} Card Damage";

            AddPlayerTimedEffectInternal(
                CultistSpellStatusId,
                spellDisplayName,
                null,
                CultistStatusDuration,
                spellStatusValue,
                false
            );
        }

        if (cultistBonusDaggerDamage != 0 || Mathf.Abs(cultistDaggerDamageMultiplier - 1f) > 0.001f)
        {
            int daggerStatusValue = cultistBonusDaggerDamage != 0
                ? cultistBonusDaggerDamage
                : Mathf.RoundToInt((cultistDaggerDamageMultiplier - 1f) * 100f);

            string daggerDisplayName = cultistBonusDaggerDamage != 0
                ? $"+{cultistBonusDaggerDamage} Dagger Damage"
                : $"x{cultistDaggerDamageMultiplier:0.##} Dagger Damage";

            AddPlayerTimedEffectInternal(
                CultistDaggerStatusId,
                daggerDisplayName,
                null,
                CultistStatusDuration,
                daggerStatusValue,
                false
            );
        }
    }

    /// <summary>
    /// Only seated visitors count, and each persistence key only once, so two seated actors sharing
    /// a key add their buffs once. The key and the cultist check use the base data, while the buff
    /// list comes from the instance data.
    /// </summary>
    private void CollectCultistBattleBuffs()
    {
        if (VisitorProgressManager.Instance == null)
        {
            Debug.Log("[CombatManager] CollectCultistBattleBuffs -> no VisitorProgressManager.");
            return;
        }

        VisitorActor[] visitors = FindObjectsByType<VisitorActor>(FindObjectsSortMode.None);
        HashSet<string> processedKeys = new HashSet<string>();

        foreach (VisitorActor actor in visitors)
        {
            if (actor == null) continue;
            if (actor.state != VisitorActor.ActorState.Seated) continue;

            VisitorData baseData = actor.BaseData != null ? actor.BaseData : actor.data;
            VisitorData instanceData = actor.data;
            if (baseData == null || instanceData == null) continue;

            string key = baseData.GetPersistenceKey();
            if (string.IsNullOrWhiteSpace(key)) continue;
            if (processedKeys.Contains(key)) continue;

            processedKeys.Add(key);

            if (!VisitorProgressManager.Instance.IsCultist(baseData))
                continue;

            List<CultistBattleBuffData> buffs = instanceData.cultistBattleBuffs;

            if (buffs == null || buffs.Count == 0)
            {
                Debug.Log($"[CombatManager] Cultist '{instanceData.displayName}' has no cultistBattleBuffs configured.");
                continue;
            }

            Debug.Log($"[CombatManager] Applying cultist buffs from '{instanceData.displayName}'");


            foreach (CultistBattleBuffData buff in buffs)
            {
                if (buff == null) continue;

                switch (buff.buffType)
                {
                    case CultistBattleBuffType.BonusMana:
                        // Mana and health bonuses are floored at 0 per buff, while flat damage
                        // bonuses may be negative.
                        cultistBonusMana += Mathf.Max(0, buff.flatValue);
                        Debug.Log($"[CombatManager]  -> BonusMana +{Mathf.Max(0, buff.flatValue)}");
                        break;

                    case CultistBattleBuffType.BonusMaxHealth:
                        cultistBonusMaxHealth += Mathf.Max(0, buff.flatValue);
                        Debug.Log($"[CombatManager]  -> BonusMaxHealth +{Mathf.Max(0, buff.flatValue)}");
                        break;

                    case CultistBattleBuffType.SpellDamageFlat:
                        cultistBonusSpellFlat += buff.flatValue;
                        Debug.Log($"[CombatManager]  -> SpellDamageFlat +{buff.flatValue}");
                        break;

                    case CultistBattleBuffType.SpellDamageMultiplier:
                        // Each multiplier is floored at 0.01 and multiplied into the total: 1.5
                        // and 2 give 3.
                        cultistSpellDamageMultiplier *= Mathf.Max(0.01f, buff.multiplierValue);
                        Debug.Log($"[CombatManager]  -> SpellDamageMultiplier x{Mathf.Max(0.01f, buff.multiplierValue)}");
                        break;
                    case CultistBattleBuffType.DaggerDamageFlat:
                        cultistBonusDaggerDamage += buff.flatValue;
                        Debug.Log($"[CombatManager]  -> DaggerDamageFlat +{buff.flatValue}");
                        break;

                    case CultistBattleBuffType.DaggerDamageMultiplier:
                        cultistDaggerDamageMultiplier *= Mathf.Max(0.01f, buff.multiplierValue);
                        Debug.Log($"[CombatManager]  -> DaggerDamageMultiplier x{Mathf.Max(0.01f, buff.multiplierValue)}");
                        break;
                    default:
                        break;
                }
            }
        }

        Debug.Log(
            $"[CombatManager] Cultist totals -> " +
            $"mana=+{cultistBonusMana}, hp=+{cultistBonusMaxHealth}, " +
            $"spellFlat=+{cultistBonusSpellFlat}, spellMult=x{cultistSpellDamageMultiplier}, " +
            $"daggerFlat=+{cultistBonusDaggerDamage}, daggerMult=x{cultistDaggerDamageMultiplier}"
        );
    }


    /// <summary>
    /// Outside combat this always fires. During combat it stays silent until the intro unlocks the
    /// world UI, so listeners are not refreshed during the intro.
    /// </summary>
    public void NotifyStatsChanged()
    {
        if (inCombat && !worldUIRevealUnlocked)
            return;

        OnTurnChanged?.Invoke();
        OnHandChanged?.Invoke();
        ForceRefreshCombatUI();
    }
}
