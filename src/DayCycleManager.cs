/*
 * Runs the end-of-day loop as a scene singleton. After combat it builds a day result and, if a
 * player is present, pushes a reward state onto the player's state machine. It then runs one
 * coroutine that plays the reward sequence, applies the day's profit to the shop's gold, shows the
 * summary and waits for the player, and finally resets the world for the next day. The
 * sequenceRunning flag stops a second BeginPostCombatSequence call from starting a parallel run
 * until the transition finishes. Along the way currentState moves through RewardSequence,
 * DaySummary and TransitionToNextDay, then back to FreeRoam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class DayCycleManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Any later duplicate destroys its whole GameObject in
    /// Awake, not just this component.
    /// </summary>
    public static DayCycleManager Instance { get; private set; }

    [Header("Day")]
    public int currentDayIndex = 1;

    [Header("Audio")]
    [SerializeField] private SoundCue dayMusicCue;
    [SerializeField] private float dayMusicFadeDuration = 1f;

    [Header("State")]
    public GameFlowState currentState = GameFlowState.FreeRoam;

    [Header("References")]
    public RewardSequenceDirector rewardSequenceDirector;
    public DaySummaryUI daySummaryUI;

    /// <summary>
    /// Set in BeginPostCombatSequence and cleared only as the last step of RewardAndSummaryRoutine.
    /// Until then, every new post-combat request returns without doing anything.
    /// </summary>
    private bool sequenceRunning = false;
    /// <summary>
    /// Found afresh on each post-combat sequence. The next-day transition does its own search
    /// instead of reading this field.
    /// </summary>
    private PlayerStateMachine activeStateMachine;

    public int CurrentDayIndex => currentDayIndex;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        PlayDayMusic();

        // Starts traps for the inspector's starting day. Later days are started by
        // TransitionToNextDayRoutine after the index increments.
        TrapManager.Instance?.BeginDay(currentDayIndex);
    }

    /// <summary>
    /// Called at Start and at the end of each transition. A missing AudioManager or cue only logs a
    /// warning, and the day continues without music.
    /// </summary>
    private void PlayDayMusic()
    {
        if (AudioManager.Instance == null)
        {
            Debug.LogWarning("[DayCycleManager] AudioManager.Instance is null. Cannot play day music.");
            return;
        }

        if (dayMusicCue == null)
        {
            Debug.LogWarning("[DayCycleManager] dayMusicCue is not assigned.");
            return;
        }

        AudioManager.Instance.PlayMusic(dayMusicCue, dayMusicFadeDuration);
    }

    /// <summary>
    /// Запускает финальную последовательность после окончания боя:
    /// reward -> экономика -> day summary -> подготовка следующего дня
    /// </summary>
    public void BeginPostCombatSequence(bool playerWon, EnemyUnit enemy)
    {
        // A second end-of-combat report during a running sequence is dropped, not queued.
        if (sequenceRunning)
            return;

        sequenceRunning = true;
        currentState = GameFlowState.RewardSequence;

        // Without a DayRewardBuilder a zeroed result is used, so the flow still runs and
        // ApplyDayEconomy applies a delta of 0. visitorResults is not set in this fallback.
        DayRewardResult dayResult = DayRewardBuilder.Instance != null
            ? DayRewardBuilder.Instance.BuildDayResult(playerWon)
            : new DayRewardResult
            {
                dayIndex = currentDayIndex,
                playerWon = playerWon,
                rentToPay = 0,
                totalCoinsEarned = 0,
                profitAfterRent = 0
            };

        // If no PlayerStateMachine is found, the reward state is skipped and the coroutine starts
        // at once.
        activeStateMachine = FindFirstObjectByType<PlayerStateMachine>();

        // The camera point and spawn point may be null when their owners are absent; they are
        // passed to PlayerRewardState as they are.
        Transform rewardCamera = rewardSequenceDirector != null
            ? rewardSequenceDirector.rewardCameraPoint
            : null;

        Transform rewardSpawn = PlayerSpawnManager.Instance != null
            ? PlayerSpawnManager.Instance.GetRewardSpawnPoint()
            : null;

        if (activeStateMachine != null)
        {
            // The summary flow starts only from opened, once the reward state reports it is
            // ready. StartCoroutine there runs on this component, so it must still be active at
            // that moment.
            PlayerRewardState rewardState = new PlayerRewardState(
                activeStateMachine,
                rewardCamera,
                rewardSpawn,
                0.6f,
                opened: () =>
                {
                    StartCoroutine(RewardAndSummaryRoutine(playerWon, dayResult));
                },
                closed: null);

            // The helper looks for PushState first. PlayerStateMachine defines it, so the current
            // player state is exited and stacked beneath the reward state.
            PushState(activeStateMachine, rewardState);
        }
        else
        {
            // Without a player state machine there is no reward state; the coroutine runs
            // immediately.
            StartCoroutine(RewardAndSummaryRoutine(playerWon, dayResult));
        }
    }

    /// <summary>
    /// Главный поток после боя:
    /// reward sequence -> day summary -> next day
    /// </summary>
    private IEnumerator RewardAndSummaryRoutine(bool playerWon, DayRewardResult dayResult)
    {
        Debug.Log(playerWon
            ? "[DayCycleManager] Combat ended with victory. Starting reward sequence."
            : "[DayCycleManager] Combat ended with defeat. Starting reward sequence.");

        if (rewardSequenceDirector != null)
        {
            // The coroutine waits for the director's sequence to finish. It receives both the
            // visitor results and the whole day result.
            yield return rewardSequenceDirector.PlaySequence(
                playerWon,
                dayResult.visitorResults,
                dayResult
            );
        }
        else
        {
            Debug.LogWarning("[DayCycleManager] rewardSequenceDirector is missing.");
        }

        if (rewardSequenceDirector != null)
        {
            // Cleanup runs after the sequence whatever the outcome. CleanupEndOfDayWorld calls it
            // again during the transition.
            rewardSequenceDirector.CleanupRewardVisuals();
        }

        // Gold is changed before the summary appears and before any world cleanup.
        ApplyDayEconomy(dayResult);

        currentState = GameFlowState.DaySummary;

        if (daySummaryUI != null)
        {
            daySummaryUI.Show(dayResult);
            // The coroutine waits until the UI reports the player is ready. If IsReadyToContinue
            // stays false, the day never advances and sequenceRunning stays true.
            yield return new WaitUntil(() => daySummaryUI.IsReadyToContinue);
        }
        else
        {
            Debug.LogWarning("[DayCycleManager] daySummaryUI is missing.");
            // A fixed one-second pause, so the transition still happens when there is no summary
            // UI.
            yield return new WaitForSeconds(1f);
        }

        currentState = GameFlowState.TransitionToNextDay;
        // Runs the transition as a nested coroutine and waits for it, so sequenceRunning is
        // cleared only after FreeRoam is restored.
        yield return StartCoroutine(TransitionToNextDayRoutine());

        sequenceRunning = false;
    }

    private void ApplyDayEconomy(DayRewardResult dayResult)
    {
        if (dayResult == null)
            return;

        if (ShopManager.Instance == null)
        {
            Debug.LogWarning("[DayCycleManager] ShopManager.Instance is null. Cannot apply day economy.");
            return;
        }

        // profitAfterRent may be negative, which lowers the shop's gold. With the format below, 35
        // logs as "+35", -20 as "-20" and 0 as "0".
        int delta = dayResult.profitAfterRent;
        ShopManager.Instance.ApplyDayDelta(delta);

        Debug.Log($"[DayCycleManager] Day economy applied: {delta:+#;-#;0}");
    }

    private IEnumerator TransitionToNextDayRoutine()
    {
        // 1) Прячем дневной summary
        if (daySummaryUI != null)
            daySummaryUI.Hide();

        // 2) Полная очистка мира вечером
        CleanupEndOfDayWorld();

        // 3) Камера назад в follow стабильно и без лишних эффектов
        if (CameraController.Instance != null)
        {
            // A 0.25-second return to the follow camera. Nothing below moves the player until
            // IsTransitioning clears.
            CameraController.Instance.ReturnToFollow(0.25f);
        }

        // 4) Дождаться, пока камера полностью закончит переход,
        // чтобы игрок не входил в зал пока камера ещё летает.
        if (CameraController.Instance != null)
        {
            while (CameraController.Instance.IsTransitioning)
            {
                // Checks once per frame.
                yield return null;
            }
        }

        // 5) Только теперь увеличиваем день
        // The end of the first day makes the spider's after-first-day line the next one it says.
        if (currentDayIndex == 1)
            SpiderAssistantManager.Instance?.NotifyFirstDayCompleted();

        // From here on the index names the new day. Traps, visitor scheduling and the day-one
        // check above all depend on this ordering.
        currentDayIndex++;

        // 6) Запускаем новый день trap-систем ДО переноса игрока
        TrapManager.Instance?.BeginDay(currentDayIndex);

        // 7) Переносим игрока в стартовую позицию дня
        Transform dayStart = PlayerSpawnManager.Instance != null
            ? PlayerSpawnManager.Instance.GetDayStartSpawnPoint()
            : null;

        // Searched again rather than reusing activeStateMachine, so whichever PlayerStateMachine
        // is in the scene now is the one moved.
        PlayerStateMachine playerSM = FindFirstObjectByType<PlayerStateMachine>();
        if (dayStart != null && playerSM != null)
        {
            // A direct transform write; no physics or controller call is involved.
            playerSM.transform.position = dayStart.position;
            Debug.Log($"[DayCycleManager] Player moved to day start spawn point: {dayStart.position}");
        }

        // 8) Возвращаем игрока в MoveState
        if (playerSM != null)
        {
            // Drops the reward state and every stacked state, then enters a fresh PlayerMoveState.
            playerSM.ResetToMoveState();
        }

        // 9) Планируем посетителей нового дня
        if (VisitorManager.Instance != null)
        {
            VisitorDay todayPreview = null;

            VisitorManager vm = VisitorManager.Instance;
            if (vm.daySchedule != null && vm.daySchedule.Count > 0)
            {
                // Days past the end of the schedule reuse its last entry. With 3 scheduled days,
                // day 5 gives clamp(4, 0, 2) = 2.
                int todayIndex = Mathf.Clamp(
                    currentDayIndex - 1,
                    0,
                    vm.daySchedule.Count - 1
                );

                todayPreview = vm.daySchedule[todayIndex];
                vm.PrepareForDay(todayPreview, todayIndex);
            }
            else
            {
                // With no schedule, the previous visitors are cleared and no new day is prepared.
                vm.ClearCurrentDayVisitors();
                Debug.LogWarning("[DayCycleManager] VisitorManager.daySchedule is empty.");
            }
        }

        // 10) Запускаем дневную музыку
        PlayDayMusic();

        // 11) Только после этого возвращаем свободный дневной режим
        currentState = GameFlowState.FreeRoam;
    }

    /// <summary>
    /// Полная вечерняя чистка всего, что было внутри дня.
    /// </summary>
    private void CleanupEndOfDayWorld()
    {
        // 1) Снимаем миньонов этого дня
        if (SeatingManager.Instance != null)
        {
            // The world is cleaned up before the camera returns and before the day index changes.
            SeatingManager.Instance.ClearAllOccupiedSeats();
        }

        // 2) Очищаем пьедесталы
        SpellPedestal[] pedestals = FindObjectsByType<SpellPedestal>(FindObjectsSortMode.None);
        for (int i = 0; i < pedestals.Length; i++)
        {
            if (pedestals[i] != null)
            {
                pedestals[i].ClearAllCards();
            }
        }

        // 3) Очищаем залы / посетителей / временные объекты дня
        if (VisitorManager.Instance != null)
        {
            VisitorManager.Instance.ClearCurrentDayVisitors();
        }

        // 4) Убираем reward-хвосты
        if (rewardSequenceDirector != null)
        {
            rewardSequenceDirector.CleanupRewardVisuals();
        }

        Debug.Log("[DayCycleManager] End-of-day world cleaned up.");
    }

    /// <summary>
    /// Максимально безопасный откат:
    /// очищает reward/summary state через reflection, если есть стек состояний,
    /// и переводит игрока в обычный MoveState.
    /// </summary>
    private void ResetPlayerStateToMove(PlayerStateMachine psm)
    {
        // Pops once, which exits the current state and re-enters or resumes the stacked one. It
        // then empties matching state collections and tries ChangeState, then PushState, with a
        // new PlayerMoveState. PlayerStateMachine has no ChangeState, so PushState is the branch
        // that applies to it.
        if (psm == null)
            return;

        // Используем PopState для правильного выхода из состояний
        InvokeIfExists(psm, "PopState");
        // Runs after the pop. The state restored by the pop is still CurrentState, so the
        // PushState that follows stacks it beneath the move state.
        ClearStateCollections(psm);
        PlayerMoveState moveState = new PlayerMoveState(psm);

        if (!InvokeIfExists(psm, "ChangeState", moveState))
        {
            if (!InvokeIfExists(psm, "PushState", moveState))
            {
                Debug.LogWarning("[DayCycleManager] Could not force PlayerMoveState (no ChangeState/PushState found).");
            }
        }

        Debug.Log("[DayCycleManager] Player forced back into PlayerMoveState.");
    }

    private void ClearStateCollections(PlayerStateMachine psm)
    {
        // GetFields returns instance fields of the runtime type plus inherited public ones.
        // Private fields declared on base classes are not included.
        FieldInfo[] fields = psm
            .GetType()
            .GetFields(
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic
            );

        for (int i = 0; i < fields.Length; i++)
        {
            FieldInfo field = fields[i];

            Type fieldType = field.FieldType;
            object value = field.GetValue(psm);

            if (value == null)
                continue;

            if (!fieldType.IsGenericType)
                continue;

            Type genericType = fieldType.GetGenericTypeDefinition();

            // Only exact Stack<T> or List<T> fields whose T is PlayerState or a subtype are
            // cleared. PlayerStateMachine's stateStack matches; an array or a Queue does not.
            bool isStack = genericType == typeof(System.Collections.Generic.Stack<>);
            bool isList = genericType == typeof(System.Collections.Generic.List<>);

            if (!isStack && !isList)
                continue;

            Type[] args = fieldType.GetGenericArguments();
            if (args.Length == 0)
                continue;

            Type elementType = args[0];

            if (!typeof(PlayerState).IsAssignableFrom(elementType))
                continue;

            MethodInfo clearMethod = value.GetType().GetMethod("Clear", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (clearMethod != null)
            {
                // Clears the collection in place through reflection, without calling Exit on the
                // states it held.
                clearMethod.Invoke(value, null);
                Debug.Log($"[DayCycleManager] Cleared state collection field '{field.Name}'.");
            }
        }
    }

    /// <summary>
    /// Returns true once the method is found and called. An exception thrown by the called method
    /// reaches the caller wrapped in TargetInvocationException.
    /// </summary>
    private bool InvokeIfExists(
        object target,
        string methodName,
        object arg = null)
    {
        if (target == null)
            return false;

        Type t = target.GetType();

        // With an argument, the lookup needs a parameter matching the argument's runtime type.
        // Without one it matches by name alone, which throws AmbiguousMatchException if the name
        // is overloaded.
        MethodInfo method = arg == null
            ? t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            : t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { arg.GetType() }, null);

        if (method == null)
            return false;

        if (arg == null)
            method.Invoke(target, null);
        else
            method.Invoke(target, new object[] { arg });

        return true;
    }

    /// <summary>
    /// Используем PushState, чтобы корректно добавить состояние в стек.
    /// Если PushState отсутствует, то ChangeState.
    /// </summary>
    private void PushState(PlayerStateMachine psm, PlayerState state)
    {
        // Looks up by name only; on PlayerStateMachine this finds the public
        // PushState(PlayerState).
        MethodInfo pushMethod = psm.GetType().GetMethod("PushState", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        if (pushMethod != null)
        {
            pushMethod.Invoke(psm, new object[] { state });
            return;
        }

        MethodInfo changeMethod = psm.GetType().GetMethod("ChangeState", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (changeMethod != null)
        {
            changeMethod.Invoke(psm, new object[] { state });
        }
    }

}
