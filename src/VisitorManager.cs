using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene singleton that plans each day's visitors and brings them to the door one at a time. The
/// day's queue is the fixed visitors, then picks from the random pool up to the regular visitor
/// capacity, with the special visitors (traders, and anyone excluded from the regular limit) set
/// aside and placed by their SpecialQueuePlacement. The next visitor is called when the door is
/// free again. The first arrivals wait until the first spider dialogue releases them.
/// </summary>
public class VisitorManager : MonoBehaviour
{
    public static VisitorManager Instance { get; private set; }

    [Header("Schedule")]
    public List<VisitorDay> daySchedule = new List<VisitorDay>();
    [Tooltip("Schedule index of the day in progress; -1 before the first day.")]
    public int currentDayIndex = -1;

    [Header("References")]
    [SerializeField] private DoorController door;

    [Header("Arrivals")]
    [Tooltip("Regular visitors per day when there is no DayVisitorCapacityManager.")]
    [SerializeField] private int defaultRegularVisitorsPerDay = 3;
    [Tooltip("Seconds between the door becoming free and the next visitor knocking.")]
    [SerializeField] private float arrivalDelay = 1.5f;
    [Tooltip("The first arrivals wait until ReleaseInitialArrivalBlock (the first spider dialogue).")]
    [SerializeField] private bool blockInitialArrivals = true;

    public event Action<VisitorDay> OnDayStarted;

    private readonly List<VisitorData> queue = new List<VisitorData>();
    private bool arrivalsBlocked;
    private Coroutine arrivalRoutine;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        arrivalsBlocked = blockInitialArrivals;
    }

    /// <summary>
    /// Plans the opening day. DayCycleManager plans the later ones, with the same mapping from its
    /// 1-based day to the 0-based schedule.
    /// </summary>
    private void Start()
    {
        if (door == null)
            door = FindFirstObjectByType<DoorController>();

        if (door != null)
            door.OnDoorClosed += ScheduleNextArrival;
        else
            Debug.LogWarning("[VisitorManager] No DoorController in the scene; visitors cannot arrive.");

        if (daySchedule != null && daySchedule.Count > 0)
        {
            int day = DayCycleManager.Instance != null ? DayCycleManager.Instance.currentDayIndex : 1;
            int index = Mathf.Clamp(day - 1, 0, daySchedule.Count - 1);
            PrepareForDay(daySchedule[index], index);
        }
    }

    private void OnDestroy()
    {
        if (door != null)
            door.OnDoorClosed -= ScheduleNextArrival;

        if (Instance == this)
            Instance = null;
    }

    public void PrepareForDay(VisitorDay day, int scheduleIndex)
    {
        ClearCurrentDayVisitors();
        currentDayIndex = scheduleIndex;

        if (day != null)
            BuildQueue(day);

        Debug.Log($"[VisitorManager] Day {scheduleIndex} planned with {queue.Count} visitors.");
        OnDayStarted?.Invoke(day);
        ScheduleNextArrival();
    }

    /// <summary>
    /// Drops the rest of the day's queue and whoever is at the door.
    /// </summary>
    public void ClearCurrentDayVisitors()
    {
        if (arrivalRoutine != null)
        {
            StopCoroutine(arrivalRoutine);
            arrivalRoutine = null;
        }

        queue.Clear();

        if (door != null)
            door.ClearCurrentVisitor();
    }

    /// <summary>
    /// Lifts the wait for the first spider dialogue; it stays lifted.
    /// </summary>
    public void ReleaseInitialArrivalBlock(bool autoCallNextIfEligible)
    {
        if (!arrivalsBlocked)
            return;

        arrivalsBlocked = false;
        Debug.Log("[VisitorManager] Initial arrival block released.");

        if (autoCallNextIfEligible)
            ScheduleNextArrival();
    }

    private void ScheduleNextArrival()
    {
        if (arrivalRoutine == null)
            arrivalRoutine = StartCoroutine(ArrivalRoutine());
    }

    private IEnumerator ArrivalRoutine()
    {
        yield return new WaitForSeconds(arrivalDelay);
        arrivalRoutine = null;
        TryCallNextVisitor();
    }

    /// <summary>
    /// Eligible when arrivals are not blocked, the door is free and someone is still queued.
    /// </summary>
    private void TryCallNextVisitor()
    {
        if (arrivalsBlocked || door == null || !door.IsFree || queue.Count == 0)
            return;

        VisitorData next = queue[0];
        queue.RemoveAt(0);

        Debug.Log($"[VisitorManager] Calling {next.displayName} to the door ({queue.Count} left today).");
        door.ReceiveVisitor(next);
    }

    /// <summary>
    /// Fixed visitors always come; random picks fill the regular places the fixed ones leave. A
    /// special visitor from either list always comes and takes no regular place. Visitors the trap
    /// has taken for good, and repeats of one visitor, are left out.
    /// </summary>
    private void BuildQueue(VisitorDay day)
    {
        List<VisitorData> specials = new List<VisitorData>();

        foreach (VisitorData visitor in day.fixedVisitors)
        {
            if (!CanSchedule(visitor, specials))
                continue;

            if (visitor.IsSpecialScheduledVisitor())
                specials.Add(visitor);
            else
                queue.Add(visitor);
        }

        List<VisitorData> candidates = new List<VisitorData>();
        foreach (VisitorData visitor in day.randomPool)
        {
            if (!CanSchedule(visitor, specials) || candidates.Contains(visitor))
                continue;

            if (visitor.IsSpecialScheduledVisitor())
                specials.Add(visitor);
            else
                candidates.Add(visitor);
        }

        int capacity = DayVisitorCapacityManager.Instance != null
            ? DayVisitorCapacityManager.Instance.CurrentRegularVisitorsPerDay
            : defaultRegularVisitorsPerDay;
        int picks = Mathf.Min(Mathf.Max(0, capacity - queue.Count), candidates.Count);

        // Partial Fisher-Yates: the first `picks` entries become a uniform random choice.
        for (int i = 0; i < picks; i++)
        {
            int j = UnityEngine.Random.Range(i, candidates.Count);
            VisitorData picked = candidates[j];
            candidates[j] = candidates[i];
            queue.Add(picked);
        }

        foreach (VisitorData special in specials)
        {
            if (special.specialQueuePlacement == SpecialQueuePlacement.AfterRegularVisitors)
                queue.Add(special);
        }

        // Ascending index order, so each index is the visitor's place in the final queue.
        foreach (VisitorData special in specials
                     .Where(s => s.specialQueuePlacement == SpecialQueuePlacement.AbsoluteIndex)
                     .OrderBy(s => s.specialQueueIndex))
            queue.Insert(Mathf.Clamp(special.specialQueueIndex, 0, queue.Count), special);
    }

    private bool CanSchedule(VisitorData visitor, List<VisitorData> specials)
    {
        if (visitor == null || queue.Contains(visitor) || specials.Contains(visitor))
            return false;

        return TrapManager.Instance == null || !TrapManager.Instance.IsVisitorPermanentlyRemoved(visitor);
    }
}
