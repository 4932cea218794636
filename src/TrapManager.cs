/*
 * Runs a tiered trap that captures visitors and, from tier 2, scores the captures against
 * contracts taken in turn from a configured list, where each condition pays coins or costs a
 * penalty at day end. The upgrade tier gates everything: tier 1 enables capturing with one slot,
 * tier 2 turns on contracts with one active condition, tier 3 makes two conditions active, and
 * tier 4 adds a second slot. BeginDay decides whether to keep or replace the contract,
 * TryCaptureVisitor writes matches into matchedConditions, and BuildDayPayoutResult and the query
 * methods read them back. The public methods that change state raise OnTrapStateChanged so
 * listeners can refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrapManager : MonoBehaviour
{
    /// <summary>
    /// Singleton; Awake keeps the first instance and destroys the GameObject of any later one.
    /// </summary>
    public static TrapManager Instance { get; private set; }

    public event Action OnTrapStateChanged;
    public event Action OnContractChanged;

    [Header("Upgrade visuals")]
    [SerializeField] private GameObject trapLeverRoot;
    [SerializeField] private GameObject contractBoardRoot;

    [Header("Runtime upgrade tier")]
    [SerializeField, Range(0, 4)] private int trapUpgradeTier = 0;

    [Header("Contracts")]
    [SerializeField] private List<TrapContractData> contracts = new List<TrapContractData>();
    /// <summary>
    /// When true, assignment wraps to the first contract after the last; when false, the last
    /// contract repeats.
    /// </summary>
    [SerializeField] private bool loopContracts = true;

    private int currentDayIndex = 1;
    private int contractCursor = 0;
    private TrapContractData currentContract;

    /// <summary>
    /// Captures for the current contract only; emptied whenever a contract is assigned or its
    /// progress is cleared, which frees the slots again.
    /// </summary>
    private readonly List<TrapCapturedRecord> capturedVisitors = new List<TrapCapturedRecord>();
    /// <summary>
    /// Keys of every visitor ever captured; nothing in this class clears it, so a captured visitor
    /// stays blocked across days and contracts.
    /// </summary>
    private readonly HashSet<string> permanentlyRemovedVisitorIds = new HashSet<string>();
    /// <summary>
    /// One flag per condition of the current contract, sized to the full condition count rather
    /// than the active count; flags only turn on during captures.
    /// </summary>
    private bool[] matchedConditions = Array.Empty<bool>();

    public TrapContractData CurrentContract => currentContract;
    public int CurrentDayIndex => currentDayIndex;
    public int TrapUpgradeTier => trapUpgradeTier;

    private class TrapCapturedRecord
    {
        public VisitorData visitorData;
        public List<int> matchedConditionIndices = new List<int>();
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        RefreshUnlockedVisuals();
    }

    public void BeginDay(int dayIndex)
    {
        currentDayIndex = dayIndex;

        // Evaluated before anything is reset, so it reflects the captures and matches left over
        // from the previous day.
        bool shouldAssignNextContract = IsTrapContractResolvedAtEndOfDay();

        if (!IsTrapUnlocked())
        {
            currentContract = null;
            capturedVisitors.Clear();
            matchedConditions = Array.Empty<bool>();
            RefreshUnlockedVisuals();
            OnContractChanged?.Invoke();
            OnTrapStateChanged?.Invoke();
            return;
        }

        if (!UsesContracts())
        {
            currentContract = null;
            capturedVisitors.Clear();
            matchedConditions = Array.Empty<bool>();
            RefreshUnlockedVisuals();
            OnContractChanged?.Invoke();
            OnTrapStateChanged?.Invoke();
            return;
        }

        // Example at tier 2: if yesterday's capture matched condition 0, the contract is resolved,
        // so progress is cleared and the next one assigned; if nothing was captured, the same
        // contract carries over with its flags intact.
        if (currentContract == null)
        {
            AssignNextContract();
        }
        else if (shouldAssignNextContract)
        {
            ClearCurrentContractProgress();
            AssignNextContract();
        }
        else
        {
            Debug.Log("[TrapManager] Carrying unfinished contract into new day: " +
                      (currentContract != null ? currentContract.displayName : "NONE"));
        }

        RefreshUnlockedVisuals();
        OnContractChanged?.Invoke();
        OnTrapStateChanged?.Invoke();
    }

    /// <summary>
    /// Returns false without changing anything once the tier is 4.
    /// </summary>
    public bool TryUpgradeTrapTier()
    {
        if (trapUpgradeTier >= 4)
        {
            Debug.Log("[TrapManager] Trap upgrade already at max tier.");
            return false;
        }

        int previousTier = trapUpgradeTier;
        trapUpgradeTier++;

        Debug.Log($"[TrapManager] Trap upgraded to tier {trapUpgradeTier}");

        // True only for the step from tier 1 to tier 2.
        bool unlockedContractSystemNow = previousTier < 2 && trapUpgradeTier >= 2;

        // After the increment the tier is at least 1, so this branch means the new tier is 1 and
        // no contract state applies yet.
        if (!UsesContracts())
        {
            currentContract = null;
            matchedConditions = Array.Empty<bool>();
            capturedVisitors.Clear();
        }
        else if (unlockedContractSystemNow)
        {
            if (currentContract == null)
            {
                AssignNextContract();
            }
        }
        else if (currentContract != null)
        {
            // Steps 2→3 and 3→4 keep the current contract and its existing matches, only resizing
            // the flag array if its length no longer fits.
            EnsureMatchedArrayFitsCurrentContract();
        }

        RefreshUnlockedVisuals();
        OnContractChanged?.Invoke();
        OnTrapStateChanged?.Invoke();
        return true;
    }

    public bool IsTrapUnlocked()
    {
        return trapUpgradeTier >= 1;
    }

    public bool UsesContracts()
    {
        return trapUpgradeTier >= 2;
    }

    /// <summary>
    /// Tiers 0–1 give 0, tier 2 gives 1, tiers 3–4 give 2.
    /// </summary>
    public int GetActiveConditionCount()
    {
        if (!UsesContracts()) return 0;
        if (trapUpgradeTier >= 3) return 2;
        return 1;
    }

    /// <summary>
    /// Tiers 1–3 give one slot, tier 4 gives two.
    /// </summary>
    public int GetMaxSlots()
    {
        if (!IsTrapUnlocked()) return 0;
        if (trapUpgradeTier >= 4) return 2;
        return 1;
    }

    /// <summary>
    /// A visitor without a usable key is never reported as removed, so it can be captured again.
    /// </summary>
    public bool IsVisitorPermanentlyRemoved(VisitorData visitor)
    {
        if (visitor == null) return false;
        string key = visitor.GetPersistenceKey();
        if (string.IsNullOrWhiteSpace(key)) return false;
        return permanentlyRemovedVisitorIds.Contains(key);
    }

    /// <summary>
    /// Rejects in order: trap locked, null visitor, no free slot, any merchant or vendor flag,
    /// flying visitors, and visitors already captured.
    /// </summary>
    public bool CanAcceptVisitor(VisitorData visitor)
    {
        if (!IsTrapUnlocked()) return false;
        if (visitor == null) return false;
        if (IsTrapFull()) return false;

        if (visitor.isMerchant || visitor.isCardVendor || visitor.isFixerMerchant) return false;
        if (visitor.canFly) return false;
        if (IsVisitorPermanentlyRemoved(visitor)) return false;

        return true;
    }

    public bool TryCaptureVisitor(VisitorData visitor)
    {
        if (!CanAcceptVisitor(visitor))
            return false;

        TrapCapturedRecord record = new TrapCapturedRecord
        {
            visitorData = visitor
        };

        // Only the first min(active, condition count) conditions are tested; with three conditions
        // at tier 2 only index 0 is checked. Flags are only set, never cleared, so one matching
        // capture keeps a condition satisfied.
        if (UsesContracts() && currentContract != null && currentContract.conditions != null)
        {
            int count = Mathf.Min(GetActiveConditionCount(), currentContract.conditions.Count);

            for (int i = 0; i < count; i++)
            {
                TrapConditionData cond = currentContract.conditions[i];
                if (cond == null) continue;
                if (cond.Matches(visitor))
                {
                    record.matchedConditionIndices.Add(i);
                    matchedConditions[i] = true;
                }
            }
        }

        capturedVisitors.Add(record);

        // Recording the key here is what makes IsVisitorPermanentlyRemoved reject this visitor on
        // later days.
        string key = visitor.GetPersistenceKey();
        if (!string.IsNullOrWhiteSpace(key))
            permanentlyRemovedVisitorIds.Add(key);

        Debug.Log("[TrapManager] Captured visitor: " + visitor.displayName +
                  ". matched=" + string.Join(",", record.matchedConditionIndices));

        OnTrapStateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Indices beyond the active count return false even if flagged, e.g. index 1 at tier 2.
    /// </summary>
    public bool IsConditionMatched(int index)
    {
        int activeCount = GetActiveConditionCount();
        if (index < 0 || index >= activeCount) return false;
        if (matchedConditions == null || index >= matchedConditions.Length) return false;
        return matchedConditions[index];
    }

    public int GetFilledSlotsCount()
    {
        if (!IsTrapUnlocked()) return 0;
        // Capped at the slot count so the value never exceeds GetMaxSlots.
        return Mathf.Min(capturedVisitors.Count, GetMaxSlots());
    }

    /// <summary>
    /// Requires every active condition to be flagged; false when contracts are off or the contract
    /// has no conditions.
    /// </summary>
    public bool AllActiveConditionsMatched()
    {
        if (!UsesContracts()) return false;
        if (currentContract == null || currentContract.conditions == null || currentContract.conditions.Count == 0)
            return false;

        int count = Mathf.Min(GetActiveConditionCount(), currentContract.conditions.Count);
        if (count <= 0) return false;

        for (int i = 0; i < count; i++)
        {
            if (matchedConditions == null || i >= matchedConditions.Length || !matchedConditions[i])
                return false;
        }

        return true;
    }

    /// <summary>
    /// At tier 0 both counts are 0, so the trap reads as full.
    /// </summary>
    public bool IsTrapFull()
    {
        return GetFilledSlotsCount() >= GetMaxSlots();
    }

    /// <summary>
    /// Tier 1 resolves only when every slot is filled; from tier 2 either all active conditions
    /// matched or the trap is full.
    /// </summary>
    public bool IsTrapContractResolvedAtEndOfDay()
    {
        if (!IsTrapUnlocked()) return false;

        if (!UsesContracts())
        {
            return IsTrapFull();
        }

        return AllActiveConditionsMatched() || IsTrapFull();
    }

    /// <summary>
    /// Example: two active conditions, reward 10 and penalty 5 each, first matched: totalDelta is
    /// 10 − 5 = 5 with two lines. With contracts off the result is empty and contractName stays
    /// null; null conditions add nothing.
    /// </summary>
    public TrapDayPayoutResult BuildDayPayoutResult()
    {
        TrapDayPayoutResult result = new TrapDayPayoutResult();

        if (!UsesContracts() || currentContract == null || currentContract.conditions == null)
            return result;

        int count = Mathf.Min(GetActiveConditionCount(), currentContract.conditions.Count);

        for (int i = 0; i < count; i++)
        {
            TrapConditionData cond = currentContract.conditions[i];
            if (cond == null) continue;

            if (IsConditionMatched(i))
            {
                result.totalDelta += cond.rewardCoins;
                result.lines.Add($"{cond.GetDisplayText()}: +{cond.rewardCoins}");
            }
            else
            {
                result.totalDelta -= cond.penaltyCoins;
                result.lines.Add($"{cond.GetDisplayText()}: -{cond.penaltyCoins}");
            }
        }

        result.contractName = currentContract.displayName;
        return result;
    }

    /// <summary>
    /// Returns an empty string for inactive or out-of-range indices and for null conditions.
    /// </summary>
    public string GetConditionDisplayText(int index)
    {
        if (!UsesContracts()) return string.Empty;
        if (currentContract == null || currentContract.conditions == null) return string.Empty;

        int activeCount = Mathf.Min(GetActiveConditionCount(), currentContract.conditions.Count);
        if (index < 0 || index >= activeCount) return string.Empty;

        TrapConditionData cond = currentContract.conditions[index];
        if (cond == null) return string.Empty;
        return cond.GetDisplayText();
    }

    /// <summary>
    /// Example with three contracts: a cursor of 3 becomes 0 when looping, or 2 otherwise, so the
    /// last contract is handed out again.
    /// </summary>
    private void AssignNextContract()
    {
        if (contracts == null || contracts.Count == 0)
        {
            currentContract = null;
            matchedConditions = Array.Empty<bool>();
            return;
        }

        if (contractCursor >= contracts.Count)
        {
            if (loopContracts) contractCursor = 0;
            else contractCursor = contracts.Count - 1;
        }

        currentContract = contracts[Mathf.Clamp(contractCursor, 0, contracts.Count - 1)];
        contractCursor++;

        int condCount = currentContract != null && currentContract.conditions != null ? currentContract.conditions.Count : 0;
        // Sized to the full condition count; a null contract entry in the list gives an empty
        // array.
        matchedConditions = new bool[Mathf.Max(0, condCount)];
        // Assigning a contract also frees every slot.
        capturedVisitors.Clear();

        Debug.Log("[TrapManager] Assigned contract: " +
                  (currentContract != null ? currentContract.displayName : "NONE"));
    }

    /// <summary>
    /// Resets captures and flags but keeps the current contract; BeginDay calls it right before
    /// assigning the next one.
    /// </summary>
    private void ClearCurrentContractProgress()
    {
        capturedVisitors.Clear();

        if (currentContract != null && currentContract.conditions != null)
        {
            matchedConditions = new bool[currentContract.conditions.Count];
        }
        else
        {
            matchedConditions = Array.Empty<bool>();
        }
    }

    /// <summary>
    /// Keeps existing flags by index when the condition count changes; shrinking drops trailing
    /// flags, growing adds false ones.
    /// </summary>
    private void EnsureMatchedArrayFitsCurrentContract()
    {
        if (currentContract == null || currentContract.conditions == null)
        {
            matchedConditions = Array.Empty<bool>();
            return;
        }

        int needed = currentContract.conditions.Count;
        if (matchedConditions != null && matchedConditions.Length == needed)
            return;

        bool[] newArray = new bool[needed];

        if (matchedConditions != null)
        {
            int copyCount = Mathf.Min(matchedConditions.Length, newArray.Length);
            for (int i = 0; i < copyCount; i++)
            {
                newArray[i] = matchedConditions[i];
            }
        }

        matchedConditions = newArray;
    }

    /// <summary>
    /// Shows the lever from tier 1 and the contract board from tier 2; unassigned roots are
    /// skipped.
    /// </summary>
    private void RefreshUnlockedVisuals()
    {
        if (trapLeverRoot != null)
            trapLeverRoot.SetActive(IsTrapUnlocked());

        if (contractBoardRoot != null)
            contractBoardRoot.SetActive(UsesContracts());
    }
}

/// <summary>
/// Day-end settlement: net coin change in totalDelta plus one text line per active condition.
/// </summary>
[Serializable]
public class TrapDayPayoutResult
{
    public string contractName;
    public int totalDelta;
    public List<string> lines = new List<string>();
}
