/*
 * Clicking this object's collider requests a dagger attack from CombatManager, but only while a
 * combat runs and it is the player's turn.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CombatDaggerView : MonoBehaviour
{
    private void OnMouseDown()
    {
        if (CombatManager.Instance == null)
        {
            return;
        }

        if (!CombatManager.Instance.IsInCombat())
        {
            return;
        }

        if (!CombatManager.Instance.IsPlayerTurn())
        {
            return;
        }

        CombatManager.Instance.PlayerDaggerAttack();
    }
}
