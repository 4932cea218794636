/*
 * Pools crystal unit objects found under this object into a process-wide table keyed by reserveId,
 * so other code can take and return units by id alone. Awake registers children by default.
 * TryTake hands out the first available unit in registration order, and ReturnToReserve gives one
 * back or destroys it if it does not belong to that reserve.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneCrystalReserveSource : MonoBehaviour
{
    [SerializeField] private string reserveId = "player_hp";
    [SerializeField] private bool autoRegisterChildrenOnAwake = true;
    [SerializeField] private bool verboseLogs = false;

    public string ReserveId => reserveId;

    /// <summary>
    /// Static, so every source with the same reserveId adds to one shared list, and the table
    /// outlives any single source.
    /// </summary>
    private static readonly Dictionary<string, List<DiegeticCrystalUnit>> pools =
        new Dictionary<string, List<DiegeticCrystalUnit>>();

    private void Awake()
    {
        if (autoRegisterChildrenOnAwake)
            RegisterChildren();
    }

    [ContextMenu("Register Children")]
    public void RegisterChildren()
    {
        if (string.IsNullOrWhiteSpace(reserveId))
        {
            Debug.LogError("[SceneCrystalReserveSource] reserveId is empty.");
            return;
        }

        if (!pools.TryGetValue(reserveId, out var list))
        {
            list = new List<DiegeticCrystalUnit>();
            pools.Add(reserveId, list);
        }

        // Passing true includes inactive children, and the Contains check makes repeat
        // registration harmless.
        DiegeticCrystalUnit[] units = GetComponentsInChildren<DiegeticCrystalUnit>(true);
        for (int i = 0; i < units.Length; i++)
        {
            var u = units[i];
            if (u == null) continue;
            if (list.Contains(u)) continue;

            u.PrepareAsReserveUnit();
            list.Add(u);

            if (verboseLogs)
                Debug.Log($"[SceneCrystalReserveSource] Registered {u.name} to reserve '{reserveId}'");
        }
    }

    public static DiegeticCrystalUnit TryTake(string reserveId)
    {
        if (string.IsNullOrWhiteSpace(reserveId))
            return null;

        if (!pools.TryGetValue(reserveId, out var list) || list == null)
            return null;

        for (int i = 0; i < list.Count; i++)
        {
            var u = list[i];
            // Entries whose objects were destroyed compare equal to null and are skipped.
            if (u == null) continue;
            if (!u.IsAvailableInReserve) continue;

            u.TakeFromReserve();
            return u;
        }

        return null;
    }

    public static void ReturnToReserve(string reserveId, DiegeticCrystalUnit unit)
    {
        if (unit == null || string.IsNullOrWhiteSpace(reserveId))
        {
            if (unit != null)
                Destroy(unit.gameObject);
            return;
        }

        // A unit that is not in this reserve's list is destroyed instead of pooled.
        if (!pools.TryGetValue(reserveId, out var list) || list == null || !list.Contains(unit))
        {
            Destroy(unit.gameObject);
            return;
        }

        unit.ReturnToReserve();
    }
}
