/*
 * Scene singleton that passes the win flag and enemy to DayCycleManager.BeginPostCombatSequence;
 * with no DayCycleManager it only logs a warning.
 */
using UnityEngine;

public class RewardSystem : MonoBehaviour
{
    public static RewardSystem Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public void DistributeRewards(bool playerWon, EnemyUnit enemy)
    {
        if (DayCycleManager.Instance == null)
        {
            Debug.LogWarning("[RewardSystem] DayCycleManager not found, reward sequence cannot start.");
            return;
        }

        DayCycleManager.Instance.BeginPostCombatSequence(playerWon, enemy);
    }
}
