/*
 * A card effect asset that spends all of the player's current mana and applies its burn status to
 * the current enemy for that many turns, never fewer than minimumTurns.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Card Effects/Burn For Spent Mana", fileName = "BurnForSpentManaEffect")]
public class BurnForSpentManaCardEffect : CardEffectData
{
    public StatusEffect burnEffect;
    public int minimumTurns = 1;

    public override void Execute(CombatManager combat, CardRuntime runtime)
    {
        if (combat == null || burnEffect == null)
        {
            return;
        }

        EnemyUnit target = combat.GetCurrentEnemy();
        if (target == null)
        {
            return;
        }

        int spent = combat.SpendAllCurrentMana();
        // The mana is already spent by now, even when the turn count comes out zero and nothing is
        // applied. Example: minimumTurns 1 with 0 spent gives 1 turn, and 3 spent gives 3.
        int appliedTurns = Mathf.Max(minimumTurns, spent);
        if (appliedTurns <= 0)
        {
            return;
        }

        target.ApplyEffect(new StatusEffectInstance(burnEffect, appliedTurns));
        combat.ReportBattleEvent("status_burn_applied");
        Debug.Log($"[BurnForSpentManaCardEffect] Applied Burn for {appliedTurns} turns (spent mana: {spent})");
    }
}
