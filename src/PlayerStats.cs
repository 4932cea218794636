/*
 * Holds the player's health, armor, timed status effects and timed damage vulnerabilities for
 * combat, and reports changes to CombatManager when one exists. Incoming damage is doubled by a
 * matching active vulnerability, then reduced by armor, then subtracted from health with a floor
 * of zero. Effects and vulnerabilities carry remaining-turn counts that ProcessEndOfTurnEffects
 * ticks down, removing each one that reaches zero. Applying a type already present refreshes it to
 * the longer duration instead of adding a second entry. StatusEffectInstance also ticks enemies,
 * dealing burn damage and toggling silence on their actions.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerStats : MonoBehaviour
{
    public static PlayerStats Instance { get; private set; }

    public int maxHealth = 10;
    public int health = 10;
    /// <summary>
    /// Subtracted from armor-affected damage but not used up by it; only ResetForCombat clears it.
    /// </summary>
    public int armor = 0;

    private readonly List<StatusEffectInstance> effects = new();
    private readonly List<PlayerDamageVulnerabilityInstance> vulnerabilities = new();

	public IReadOnlyList<StatusEffectInstance> ActiveEffects => effects;
	public IReadOnlyList<PlayerDamageVulnerabilityInstance> ActiveVulnerabilities => vulnerabilities;

	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
	}

	/// <summary>
	/// Restores full health and empties both lists without notifying CombatManager.
	/// </summary>
	public void ResetForCombat()
    {
        health = maxHealth;
        armor = 0;
        effects.Clear();
        vulnerabilities.Clear();
    }

    public void GainArmor(int amount)
    {
        if (amount <= 0)
            return;

        armor += amount;
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public void ReceiveDamage(int d)
    {
        ReceiveDamage(new DamageInfo(d, DamageType.Physical, DamageSourceKind.Unknown, false, false));
    }

    public void ReceiveDamage(DamageInfo info)
    {
        // Null or non-positive amounts do nothing, so no notification is sent.
        if (info == null || info.amount <= 0)
            return;

        int dmg = info.amount;

        // Doubling comes before armor. Example: 5 fire damage with a fire vulnerability and 3
        // armor gives 10 − 3 = 7, not (5 − 3) × 2 = 4.
        if (info.affectedByTraits && HasVulnerabilityTo(info.damageType))
        {
            dmg *= 2;
        }

        if (info.affectedByArmor && armor > 0)
        {
            // Armor can reduce damage to zero but never turns it into healing.
            dmg = Mathf.Max(0, dmg - armor);
        }

        health -= dmg;
        if (health < 0)
            health = 0;

        // Reports the damage after modifiers, which may be 0.
        CombatManager.Instance?.NotifyPlayerDamaged(dmg);

        Debug.Log($"[PlayerStats] Took {dmg} {info.damageType} damage from {info.sourceKind}, hp={health}, armor={armor}");
    }

    public void Heal(int amount)
    {
        if (amount <= 0)
            return;

        health = Mathf.Min(maxHealth, health + amount);
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public bool IsDead => health <= 0;

    public void AddEffect(StatusEffectInstance e)
    {
        if (e == null)
            return;

        effects.Add(e);
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public void ApplyOrRefreshEffect(StatusEffect effect, int turnsOverride = -1)
    {
        if (effect == null)
            return;

        // A turnsOverride above zero wins; otherwise effect.duration is used with a floor of 1, so
        // a duration of 0 still lasts one turn.
        int turns = turnsOverride > 0 ? turnsOverride : Mathf.Max(1, effect.duration);

        for (int i = 0; i < effects.Count; i++)
        {
            var existing = effects[i];
            if (existing == null || existing.effect == null)
                continue;

            // Matching is by effect type. The new effect replaces the stored one and remaining
            // turns become the larger value: 2 left plus an apply of 3 gives 3; 5 left plus 3
            // stays 5.
            if (existing.effect.type == effect.type)
            {
                existing.effect = effect;
                existing.remainingTurns = Mathf.Max(existing.remainingTurns, turns);
                CombatManager.Instance?.NotifyStatsChanged();
                return;
            }
        }

        effects.Add(new StatusEffectInstance(effect, turns));
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public bool HasEffectType(StatusEffectType type)
    {
        for (int i = 0; i < effects.Count; i++)
        {
            var instance = effects[i];
            if (instance == null || instance.effect == null)
                continue;

            // Expired instances still in the list before end-of-turn removal don't count.
            if (instance.effect.type == type && !instance.IsExpired)
                return true;
        }

        return false;
    }

    public void ApplyOrRefreshVulnerability(DamageType damageType, int turns)
    {
        // DamageType.None is ignored, and turns are floored at 1.
        if (damageType == DamageType.None)
            return;

        turns = Mathf.Max(1, turns);

        for (int i = 0; i < vulnerabilities.Count; i++)
        {
            var existing = vulnerabilities[i];
            if (existing == null)
                continue;

            if (existing.damageType == damageType)
            {
                existing.remainingTurns = Mathf.Max(existing.remainingTurns, turns);
                CombatManager.Instance?.NotifyStatsChanged();
                return;
            }
        }

        vulnerabilities.Add(new PlayerDamageVulnerabilityInstance(damageType, turns));
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public bool HasVulnerabilityTo(DamageType damageType)
    {
        for (int i = 0; i < vulnerabilities.Count; i++)
        {
            var vuln = vulnerabilities[i];
            if (vuln == null)
                continue;

            if (vuln.damageType == damageType && !vuln.IsExpired)
                return true;
        }

        return false;
    }

    public void ProcessEndOfTurnEffects()
    {
        // Iterates backward so RemoveAt doesn't skip entries. Effects tick before vulnerabilities,
        // so a vulnerability in its last turn still doubles this turn's burn damage.
        for (int i = effects.Count - 1; i >= 0; i--)
        {
            var e = effects[i];
            e.TickPlayer(this);

            if (e.IsExpired)
                effects.RemoveAt(i);
        }

        for (int i = vulnerabilities.Count - 1; i >= 0; i--)
        {
            var vuln = vulnerabilities[i];
            if (vuln == null)
                continue;

            vuln.Tick();

            if (vuln.IsExpired)
                vulnerabilities.RemoveAt(i);
        }

        // One notification is sent after both lists are processed.
        CombatManager.Instance?.NotifyStatsChanged();
    }
}

/// <summary>
/// A timed doubling of one damage type against the player; the constructor floors turns at 1.
/// </summary>
public class PlayerDamageVulnerabilityInstance
{
    public DamageType damageType;
    public int remainingTurns;

    public DamageType DamageType => damageType;
    public int RemainingTurns => remainingTurns;
    public bool IsExpired => remainingTurns <= 0;

    public PlayerDamageVulnerabilityInstance(DamageType damageType, int turns)
    {
        this.damageType = damageType;
        this.remainingTurns = Mathf.Max(1, turns);
    }

    public void Tick()
    {
        remainingTurns -= 1;
    }
}

/// <summary>
/// Pairs a status effect with its remaining turns; the same instance type ticks both players and
/// enemies.
/// </summary>
public class StatusEffectInstance
{
    public StatusEffect effect;
    public int remainingTurns;

    public StatusEffect Effect => effect;
    public int RemainingTurns => remainingTurns;
    public int Magnitude => effect != null ? effect.magnitude : 0;

    public StatusEffectInstance(StatusEffect eff, int turns)
    {
        effect = eff;
        // Not floored here; ApplyOrRefreshEffect floors the value before constructing.
        remainingTurns = turns;
    }

    public void TickPlayer(PlayerStats player)
    {
        // A null effect or target makes the tick do nothing, including no countdown.
        if (effect == null || player == null)
            return;

        // On the player, only Burn acts each turn: fire damage equal to effect.magnitude, from a
        // Status source.
        if (effect.type == StatusEffectType.Burn)
        {
            player.ReceiveDamage(new DamageInfo(
                effect.magnitude,
                DamageType.Fire,
                DamageSourceKind.Status,
                false,
                true
            ));
        }

        // Counts down even for types with no player action.
        remainingTurns -= 1;
    }

    public void TickEnemy(EnemyUnit enemy)
    {
        if (effect == null || enemy == null)
            return;

        switch (effect.type)
        {
            case StatusEffectType.Burn:
                enemy.ReceiveDamage(new DamageInfo(
                    effect.magnitude,
                    DamageType.Fire,
                    DamageSourceKind.Status,
                    false,
                    true
                ));
                break;

            // Silence marks every enemy action as silenced on each tick.
            case StatusEffectType.Silence:
                foreach (var a in enemy.actions)
                {
                    a.silenced = true;
                }
                break;
        }

        remainingTurns -= 1;

        // On the tick that brings remainingTurns to zero, every action of the enemy is unsilenced.
        if (remainingTurns <= 0 && effect.type == StatusEffectType.Silence)
        {
            foreach (var a in enemy.actions)
            {
                a.silenced = false;
            }
        }
    }

    public bool IsExpired => remainingTurns <= 0;
}
