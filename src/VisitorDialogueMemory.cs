using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks which visitor IDs have already had their first encounter greeting.
/// Combines in-session HashSet with PlayerPrefs so returning visitors
/// (same ID) are remembered across scene loads and play sessions.
/// </summary>
public static class VisitorDialogueMemory
{
    /// <summary>
    /// Each saved key is this prefix plus the visitor ID. A stored value of 1 means the visitor was
    /// greeted.
    /// </summary>
    private const string PlayerPrefsPrefix = "VisitorFirstEncounter_";
    private static readonly HashSet<string> seenVisitorIds = new HashSet<string>();

    public static bool HasSeenFirstEncounter(string visitorId)
    {
        if (string.IsNullOrWhiteSpace(visitorId))
        {
            // Blank IDs never count as seen and are never stored.
            return false;
        }

        if (seenVisitorIds.Contains(visitorId))
        {
            return true;
        }

        // A PlayerPrefs hit is cached in the set, so later checks for this ID skip PlayerPrefs.
        if (PlayerPrefs.GetInt(PlayerPrefsPrefix + visitorId, 0) == 1)
        {
            seenVisitorIds.Add(visitorId);
            return true;
        }

        return false;
    }

    public static void MarkFirstEncounterSeen(string visitorId)
    {
        if (string.IsNullOrWhiteSpace(visitorId))
        {
            return;
        }

        if (!seenVisitorIds.Contains(visitorId))
        {
            seenVisitorIds.Add(visitorId);
        }

        PlayerPrefs.SetInt(PlayerPrefsPrefix + visitorId, 1);
        // Saving at once keeps the mark even if the game quits before PlayerPrefs would otherwise
        // be written.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Optional: reset all first-encounter greetings known in this session (e.g. new run reset).
    /// </summary>
    public static void ResetAll()
    {
        // Only IDs in this session's set are deleted. Keys saved earlier and not looked up this
        // session stay in PlayerPrefs.
        foreach (string id in seenVisitorIds)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                PlayerPrefs.DeleteKey(PlayerPrefsPrefix + id);
            }
        }

        seenVisitorIds.Clear();
        PlayerPrefs.Save();
    }
}
