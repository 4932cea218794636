/*
 * Defines the data for one combat trait and a scene list that maps a trait kind and key to a
 * prefab. GetPrefab scans the entries in order and returns the first whose kind matches and whose
 * key matches after normalising. Entries with no prefab are skipped, and no match returns null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldCombatTraitData
{
    public WorldCombatTraitKind kind;
    public string key;
    public string title;
    [TextArea]
    public string description;

    /// <summary>
    /// When set, the row uses this prefab instead of asking the library.
    /// </summary>
    public GameObject prefabOverride;

    public WorldCombatTraitData() { }

    public WorldCombatTraitData(WorldCombatTraitKind kind, string key, string title, string description, GameObject prefabOverride = null)
    {
        this.kind = kind;
        this.key = key;
        this.title = title;
        this.description = description;
        this.prefabOverride = prefabOverride;
    }
}

[System.Serializable]
public class WorldCombatTraitPrefabEntry
{
    public WorldCombatTraitKind kind;
    public string key;
    public GameObject prefab;
}

public class WorldCombatTraitPrefabLibrary : MonoBehaviour
{
    [SerializeField] private List<WorldCombatTraitPrefabEntry> entries = new List<WorldCombatTraitPrefabEntry>();
    [SerializeField] private bool verboseLogs = true;

    public GameObject GetPrefab(WorldCombatTraitKind kind, string key)
    {
        // Both sides are trimmed and lower-cased, so " Burn " finds an entry keyed "burn". Null or
        // blank keys become empty and match only each other.
        string cleanKey = NormalizeKey(key);

        if (verboseLogs)
            Debug.Log($"[WorldCombatTraitPrefabLibrary] Lookup kind={kind}, key={cleanKey}");

        for (int i = 0; i < entries.Count; i++)
        {
            var e = entries[i];
            if (e == null || e.prefab == null) continue;

            string entryKey = NormalizeKey(e.key);

            if (e.kind == kind && entryKey == cleanKey)
            {
                if (verboseLogs)
                    Debug.Log($"[WorldCombatTraitPrefabLibrary] Found prefab '{e.prefab.name}' for key={cleanKey}");

                return e.prefab;
            }
        }

        if (verboseLogs)
            Debug.LogWarning($"[WorldCombatTraitPrefabLibrary] No prefab found for kind={kind}, key={cleanKey}");

        return null;
    }

    private string NormalizeKey(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";

        return value.Trim().ToLowerInvariant();
    }
}
