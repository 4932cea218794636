/*
 * Tracks how many regular visitors each day allows: a base count plus one per purchased upgrade
 * level, up to a maximum number of levels. One scene-wide instance is exposed through Instance.
 * TryBuyUpgrade checks CanUpgrade before raising the purchased count, and
 * CurrentRegularVisitorsPerDay derives the daily count from that count.
 */
using UnityEngine;

public class DayVisitorCapacityManager : MonoBehaviour
{
    public static DayVisitorCapacityManager Instance { get; private set; }

    [Header("Capacity")]
    [SerializeField] private int baseRegularVisitorsPerDay = 3;
    [SerializeField] private int maxUpgradeLevels = 7;
    [SerializeField] private int purchasedUpgradeLevels = 0;

    public int BaseRegularVisitorsPerDay => baseRegularVisitorsPerDay;
    public int PurchasedUpgradeLevels => purchasedUpgradeLevels;
    public int MaxUpgradeLevels => maxUpgradeLevels;

    public int CurrentRegularVisitorsPerDay
    {
        get
        {
            // The clamp keeps the result between base and base plus max, even if the serialized
            // purchased count is out of range; with base 3 and max 7, a purchased count of 9 gives
            // 10.
            return Mathf.Clamp(
                baseRegularVisitorsPerDay + purchasedUpgradeLevels,
                baseRegularVisitorsPerDay,
                baseRegularVisitorsPerDay + maxUpgradeLevels
            );
        }
    }

    private void Awake()
    {
        // A later copy destroys its own GameObject, so the first instance to run Awake remains
        // Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public bool CanUpgrade()
    {
        return purchasedUpgradeLevels < maxUpgradeLevels;
    }

    public int GetNextLevelNumber()
    {
        // One-based number of the level the next purchase would buy, so with 0 purchased it
        // returns 1.
        return purchasedUpgradeLevels + 1;
    }

    public bool TryBuyUpgrade()
    {
        if (!CanUpgrade())
        {
            Debug.Log("[DayVisitorCapacityManager] Max visitor capacity upgrade reached.");
            return false;
        }

        purchasedUpgradeLevels++;
        Debug.Log($"[DayVisitorCapacityManager] Upgraded. purchasedUpgradeLevels={purchasedUpgradeLevels}, CurrentRegularVisitorsPerDay={CurrentRegularVisitorsPerDay}");
        return true;
    }
}
