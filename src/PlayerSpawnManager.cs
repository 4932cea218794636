using UnityEngine;

/// <summary>
/// Центральная точка спавна игрока по этапам игры.
/// DayCycleManager спрашивает ee *где игрок должен появиться* сейчас.
/// </summary>
public class PlayerSpawnManager : MonoBehaviour
{
    public static PlayerSpawnManager Instance { get; private set; }

    [Header("Spawn points")]
    public Transform dayStartSpawnPoint;
    public Transform rewardSpawnPoint;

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
    /// May return null when unassigned; DayCycleManager then skips moving the player.
    /// </summary>
    public Transform GetDayStartSpawnPoint()
    {
        return dayStartSpawnPoint;
    }

    public Transform GetRewardSpawnPoint()
    {
        return rewardSpawnPoint;
    }
}
