using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that starts the ritual fight: CombatManager.StartCombat with the ritual's enemy and the
/// cards laid on the spell pedestal. RitualStand asks CanStartRitual while its hold runs and calls
/// TryPerformRitual when the hold completes.
/// </summary>
public class RitualManager : MonoBehaviour
{
    public static RitualManager Instance { get; private set; }

    [Header("References")]
    [Tooltip("The pedestal whose laid cards are the deck.")]
    [SerializeField] private SpellPedestal pedestal;

    [Header("Enemy")]
    [Tooltip("Enemy prefab (with EnemyUnit) that CombatManager spawns at its enemy spawn point.")]
    [SerializeField] private GameObject enemyPrefab;

    private void Awake()
    {
        // A later duplicate destroys its whole GameObject and keeps the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// The ritual needs a CombatManager that is not already fighting, an enemy, and at least one
    /// card on the pedestal. reason says what is missing, and is empty when the ritual can start.
    /// </summary>
    public bool CanStartRitual(out string reason)
    {
        if (CombatManager.Instance == null)
        {
            reason = "No CombatManager.";
            return false;
        }

        if (CombatManager.Instance.IsInCombat())
        {
            reason = "Combat is already running.";
            return false;
        }

        if (enemyPrefab == null)
        {
            reason = "No enemy for the ritual.";
            return false;
        }

        if (pedestal == null)
        {
            reason = "No spell pedestal.";
            return false;
        }

        if (pedestal.GetPreparedCards().Count == 0)
        {
            reason = "No cards on the pedestal.";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Starts the fight when CanStartRitual allows it. RitualStand fades the screen out before this
    /// call, so a refused ritual fades it back in rather than leaving it black.
    /// </summary>
    public bool TryPerformRitual()
    {
        if (!CanStartRitual(out string reason))
        {
            Debug.LogWarning($"[RitualManager] Ritual refused: {reason}");

            if (ScreenFader.Instance != null && ScreenFader.Instance.IsFullyBlack())
                StartCoroutine(ScreenFader.Instance.FadeInRoutine(0.35f));

            return false;
        }

        List<SpellCardData> cards = pedestal.GetPreparedCards();
        Debug.Log($"[RitualManager] Ritual performed: {enemyPrefab.name} with {cards.Count} cards.");
        CombatManager.Instance.StartCombat(enemyPrefab, cards);
        return true;
    }
}
