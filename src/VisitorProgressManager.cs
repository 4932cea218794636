/*
 * Keeps in-memory progress for each visitor: whether the first encounter has happened in normal
 * and cultist form, and cultist points that switch the visitor to its cultist data once a
 * threshold is reached. Entries are keyed by the trimmed visitorId or, when that is blank, the
 * object's name; encounter flags use the same base plus a "_normal" or "_cultist" suffix, so they
 * live in separate entries from the points. ResetAllProgress wipes everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisitorProgressManager : MonoBehaviour
{
    /// <summary>
    /// Singleton; a second instance destroys its own GameObject in Awake.
    /// </summary>
    public static VisitorProgressManager Instance { get; private set; }

    private class ProgressEntry
    {
        public bool firstEncounterSeen;
        public int cultistPoints;
        public bool isCultist;
    }

    /// <summary>
    /// Holds both kinds of entry; visitorId " abc " stores points under "abc" and encounters under
    /// "abc_normal" and "abc_cultist".
    /// </summary>
    private readonly Dictionary<string, ProgressEntry> entries = new Dictionary<string, ProgressEntry>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private string GetKey(VisitorData data)
    {
        if (data == null) return null;
        if (!string.IsNullOrWhiteSpace(data.visitorId))
            return data.visitorId.Trim();
        return data.name;
    }

    /// <summary>
    /// Creates an entry even for read-only queries such as IsCultist or GetCultistPoints; returns
    /// null when no key can be built.
    /// </summary>
    private ProgressEntry GetOrCreate(VisitorData data)
    {
        string key = GetKey(data);
        if (string.IsNullOrWhiteSpace(key))
            return null;

        if (!entries.TryGetValue(key, out ProgressEntry entry))
        {
            entry = new ProgressEntry();
            entries[key] = entry;
        }

        return entry;
    }

    /// <summary>
    /// Swaps to the cultist data only when the visitor is flagged cultist and cultistData is set.
    /// </summary>
    public VisitorData GetEffectiveData(VisitorData baseData)
    {
        if (baseData == null)
            return null;

        if (IsCultist(baseData) && baseData.cultistData != null)
            return baseData.cultistData;

        return baseData;
    }

    /// <summary>
    /// True only on the first call for a given visitor and form; later calls return false.
    /// </summary>
    public bool TryConsumeFirstEncounter(VisitorData data, bool cultistForm)
    {
        string key = GetEncounterKey(data, cultistForm);
        if (string.IsNullOrWhiteSpace(key))
            return false;

        if (!entries.TryGetValue(key, out ProgressEntry entry))
        {
            entry = new ProgressEntry();
            entries[key] = entry;
        }

        if (entry.firstEncounterSeen)
            return false;

        entry.firstEncounterSeen = true;
        return true;
    }

    public bool HasSeenFirstEncounter(VisitorData data, bool cultistForm)
    {
        string key = GetEncounterKey(data, cultistForm);
        if (string.IsNullOrWhiteSpace(key))
            return false;

        return entries.TryGetValue(key, out ProgressEntry entry) && entry.firstEncounterSeen;
    }

    public int GetCultistPoints(VisitorData data)
    {
        ProgressEntry entry = GetOrCreate(data);
        return entry != null ? entry.cultistPoints : 0;
    }

    public bool IsCultist(VisitorData data)
    {
        ProgressEntry entry = GetOrCreate(data);
        return entry != null && entry.isCultist;
    }

    /// <summary>
    /// Returns true only on the call that crosses the threshold; once cultist, further points are
    /// ignored. Example: required 3, points 2, adding 2 gives 4, so the visitor becomes cultist. A
    /// required value of 0 is raised to 1.
    /// </summary>
    public bool AddCultistPoints(VisitorData data, int amount)
    {
        if (data == null || amount <= 0)
            return false;

        ProgressEntry entry = GetOrCreate(data);
        if (entry == null)
            return false;

        if (entry.isCultist)
            return false;

        entry.cultistPoints += amount;

        int required = Mathf.Max(1, data.cultistPointsRequired);
        if (entry.cultistPoints >= required)
        {
            entry.isCultist = true;
            Debug.Log($"[VisitorProgressManager] {data.displayName} became cultist. Points: {entry.cultistPoints}/{required}");
            return true;
        }

        Debug.Log($"[VisitorProgressManager] {data.displayName} cultist points: {entry.cultistPoints}/{required}");
        return false;
    }

    private string GetEncounterKey(VisitorData data, bool cultistForm)
    {
        if (data == null) return null;

        string baseKey = !string.IsNullOrWhiteSpace(data.visitorId) ? data.visitorId.Trim() : data.name;
        return cultistForm ? baseKey + "_cultist" : baseKey + "_normal";
    }

    public void ResetAllProgress()
    {
        entries.Clear();
    }
}
