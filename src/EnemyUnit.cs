/*
 * Defines an enemy combatant: stats, damage traits, configurable actions, status effects, drops
 * and simple visual states. Each turn, TakeTurn picks a random action, reports it to the combat
 * manager and plays its visual. Unless the action is silenced, it then carries out the effect on
 * the player through PlayerStats. Incoming damage passes through GetModifiedDamageAmount for
 * traits and armor before it lowers health. Visuals are swapped by enabling one registered object
 * at a time, temporary ones fall back to idle, and the death sequence shrinks the enemy and hides
 * them all.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyAction
{
    public string name;
    [TextArea(2, 5)]
    public string description;

    public EnemyActionType actionType;

    [Header("Base damage")]
    public int damage = 1;
    public DamageType damageType = DamageType.Physical;
    public bool affectedByArmor;

    [Header("Armor action")]
    public int armorGain = 1;

    [Header("Burn action")]
    public StatusEffect statusEffect;
    public int statusTurnsOverride;
    public int bonusDamageIfTargetAlreadyBurning;

    [Header("Multi-hit / vulnerability action")]
    public int hitCount = 2;
    public int vulnerabilityTurns = 1;

    [Header("Triple element action")]
    public DamageType secondDamageType = DamageType.Cold;
    public DamageType thirdDamageType = DamageType.Necrotic;

    public bool isNoisy;
    public bool silenced;

    [Header("Optional visual override")]
    public GameObject overrideVisual;
    /// <summary>
    /// A value of zero or below means defaultActionVisualDuration is used instead.
    /// </summary>
    public float overrideVisualDuration = -1f;
}

public class EnemyUnit : MonoBehaviour
{
    [Header("Stats")]
    public string enemyName = "Monster";
    public int level = 1;
    public int maxHealth = 5;
    public List<EnemyAction> actions = new List<EnemyAction>();
    public List<string> tags = new List<string>();

    /// <summary>
    /// Set to maxHealth in Awake and clamped at zero by ReceiveDamage; any value of zero or below
    /// counts as dead.
    /// </summary>
    public int health;
    /// <summary>
    /// Reduces each hit that is affected by armor but is not lowered by the hits it blocks.
    /// </summary>
    public int armor;

    [Header("Traits")]
    public List<DamageType> vulnerabilities = new List<DamageType>();
    public List<DamageType> resistances = new List<DamageType>();

    [Header("Visual states")]
    public GameObject idleVisual;
    public GameObject attackVisual;
    public GameObject hurtVisual;
    public float defaultActionVisualDuration = 0.7f;
    public float hurtVisualDuration = 0.4f;

    [Header("Death")]
    public float deathDuration = 0.45f;
    public float deathShakeStrength = 0.12f;

    [Header("Guaranteed drops")]
    public Transform dropSpawnPoint;
    public List<EnemyDropEntry> guaranteedDrops = new List<EnemyDropEntry>();
    public float dropSpreadRadius = 0.45f;
    public float dropUpOffset = 0.2f;

    readonly List<StatusEffectInstance> effects = new List<StatusEffectInstance>();
    /// <summary>
    /// Lists every object SetActiveVisual toggles, without duplicates, so one object may serve as
    /// several states.
    /// </summary>
    readonly List<GameObject> registeredVisuals = new List<GameObject>();

    private Coroutine visualRoutine;
    private bool deathSequencePlayed;

    public IReadOnlyList<StatusEffectInstance> ActiveEffects => effects;

    void Awake()
    {
        health = maxHealth;

        // An empty list gets two plain attacks so that TakeTurn has something to pick.
        if (actions.Count == 0)
        {
            actions.Add(new EnemyAction { name = "Bite", description = "A brutal bite attack.", damage = 2, isNoisy = true });
            actions.Add(new EnemyAction { name = "Scratch", description = "A quick scratch attack.", damage = 1, isNoisy = false });
        }

        RegisterVisuals();
        SetActiveVisual(idleVisual);
    }

    /// <summary>
    /// Changes only name, health, armor and tags, leaving actions, traits and visuals as they are.
    /// </summary>
    public void InitializeAsDummy()
    {
        enemyName = "Dummy";
        maxHealth = 3;
        health = maxHealth;
        armor = 0;
        tags.Add("dummy");
    }

    public void GainArmor(int amount)
    {
        // Zero or negative amounts are ignored and send no stats notification.
        if (amount <= 0)
            return;

        armor += amount;
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public void SwapTraits()
    {
        // Copies both lists so that after the swap neither field shares a list with the other.
        var previousVulnerabilities = new List<DamageType>(vulnerabilities);
        vulnerabilities = new List<DamageType>(resistances);
        resistances = previousVulnerabilities;
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public int GetModifiedDamageAmount(DamageInfo info)
    {
        if (info == null)
            return 0;

        // The order matters: vulnerability doubles, resistance then halves with integer division,
        // and armor is subtracted last. For 5 damage against an enemy that is both vulnerable and
        // resistant and has 2 armor: 5 → 10 → 5 → 3. For 3 damage with resistance only: 3 → 1.
        int result = Mathf.Max(0, info.amount);

        if (info.affectedByTraits)
        {
            if (vulnerabilities.Contains(info.damageType))
                result *= 2;

            if (resistances.Contains(info.damageType))
                result = Mathf.Max(0, result / 2);
        }

        if (info.affectedByArmor && armor > 0)
            result = Mathf.Max(0, result - armor);

        return result;
    }

    void RegisterVisuals()
    {
        registeredVisuals.Clear();

        TryRegisterVisual(idleVisual);
        TryRegisterVisual(attackVisual);
        TryRegisterVisual(hurtVisual);

        if (actions != null)
        {
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i] != null)
                    TryRegisterVisual(actions[i].overrideVisual);
            }
        }
    }

    void TryRegisterVisual(GameObject go)
    {
        if (go == null)
            return;

        if (!registeredVisuals.Contains(go))
            registeredVisuals.Add(go);
    }

    void SetActiveVisual(GameObject active)
    {
        // Turns off every registered object except the given one; passing null or an unregistered
        // object turns them all off.
        for (int i = 0; i < registeredVisuals.Count; i++)
        {
            if (registeredVisuals[i] != null)
                registeredVisuals[i].SetActive(registeredVisuals[i] == active);
        }
    }

    void DisableAllVisuals()
    {
        for (int i = 0; i < registeredVisuals.Count; i++)
        {
            if (registeredVisuals[i] != null)
                registeredVisuals[i].SetActive(false);
        }
    }

    void PlayTemporaryVisual(GameObject visual, float duration)
    {
        if (visual == null)
            return;

        // The newest temporary visual wins, and the stopped routine never returns the enemy to
        // idle.
        if (visualRoutine != null)
            StopCoroutine(visualRoutine);

        visualRoutine = StartCoroutine(TemporaryVisualRoutine(visual, duration));
    }

    IEnumerator TemporaryVisualRoutine(GameObject visual, float duration)
    {
        SetActiveVisual(visual);
        // Waits at least 0.01 seconds, even for a zero or negative duration.
        yield return new WaitForSeconds(Mathf.Max(0.01f, duration));

        // Skips the return to idle once the enemy is dead, so the death sequence keeps control of
        // the visuals.
        if (!IsDead && !deathSequencePlayed)
            SetActiveVisual(idleVisual);

        visualRoutine = null;
    }

    public void TakeTurn()
    {
        if (IsDead)
            return;

        if (actions == null || actions.Count == 0)
            return;

        // The int overload of Range excludes the upper bound, so any index from 0 to Count-1 can
        // be picked.
        var a = actions[UnityEngine.Random.Range(0, actions.Count)];
        if (a == null)
            return;

        CombatManager.Instance?.AnnounceEnemyAction(a.name);
        CombatManager.Instance?.ReportBattleEvent("enemy_action:" + a.name);

        if (a.isNoisy)
            CombatManager.Instance?.ReportBattleEvent("battle_noise");

        var actionVisual = a.overrideVisual != null ? a.overrideVisual : attackVisual;
        float duration = a.overrideVisualDuration > 0f ? a.overrideVisualDuration : defaultActionVisualDuration;
        PlayTemporaryVisual(actionVisual, duration);

        // A silenced action is still announced, can still report noise and plays its visual, but
        // has no effect.
        if (a.silenced)
        {
            CombatManager.Instance?.ReportBattleEvent("enemy_silenced");
            return;
        }

        ExecuteAction(a);
    }

    void ExecuteAction(EnemyAction a)
    {
        switch (a.actionType)
        {
            case EnemyActionType.Attack:
                DealDamageToPlayer(a.damage, a.damageType, a.affectedByArmor, false);
                break;

            case EnemyActionType.GainArmorAndStrikeWithArmor:
            {
                // Armor is raised first and the strike uses the new total. With 2 armor and
                // armorGain 1 it hits for 3 physical damage, skipping the player's armor and
                // traits.
                GainArmor(Mathf.Max(0, a.armorGain));
                DealDamageToPlayer(armor, DamageType.Physical, false, false);
                break;
            }

            case EnemyActionType.ApplyBurnWithBonusIfAlreadyBurning:
                ExecuteApplyBurnWithBonus(a);
                break;

            case EnemyActionType.ApplyPlayerVulnerabilityAndMultiHit:
                ExecuteApplyPlayerVulnerabilityAndMultiHit(a);
                break;

            case EnemyActionType.TripleElementStrike:
                ExecuteTripleElementStrike(a);
                break;
        }
    }

    void ExecuteApplyBurnWithBonus(EnemyAction a)
    {
        if (PlayerStats.Instance == null)
            return;

        // Checked before the new burn is applied, so the bonus only lands on a target that was
        // already burning.
        if (PlayerStats.Instance.HasEffectType(StatusEffectType.Burn) && a.bonusDamageIfTargetAlreadyBurning > 0)
            DealDamageToPlayer(a.bonusDamageIfTargetAlreadyBurning, a.damageType, false, true);

        if (a.statusEffect != null)
        {
            // A positive override takes precedence over the effect's own duration.
            int turns = a.statusTurnsOverride > 0 ? a.statusTurnsOverride : a.statusEffect.duration;
            PlayerStats.Instance.ApplyOrRefreshEffect(a.statusEffect, turns);
        }
    }

    void ExecuteApplyPlayerVulnerabilityAndMultiHit(EnemyAction a)
    {
        if (PlayerStats.Instance == null)
            return;

        int turns = Mathf.Max(1, a.vulnerabilityTurns);
        // The vulnerability is applied before the hits are sent. Even when set to zero, at least
        // one turn and at least one hit are used.
        PlayerStats.Instance.ApplyOrRefreshVulnerability(a.damageType, turns);

        int hits = Mathf.Max(1, a.hitCount);
        for (int i = 0; i < hits; i++)
            DealDamageToPlayer(a.damage, a.damageType, a.affectedByArmor, true);
    }

    void ExecuteTripleElementStrike(EnemyAction a)
    {
        // Three separate hits of the same amount, each of which the player's traits may change
        // differently.
        DealDamageToPlayer(a.damage, a.damageType, a.affectedByArmor, true);
        DealDamageToPlayer(a.damage, a.secondDamageType, a.affectedByArmor, true);
        DealDamageToPlayer(a.damage, a.thirdDamageType, a.affectedByArmor, true);
    }

    void DealDamageToPlayer(int amount, DamageType damageType, bool affectedByArmor, bool affectedByTraits)
    {
        // Zero or negative amounts send nothing to the player.
        if (amount <= 0)
            return;

        PlayerStats.Instance?.ReceiveDamage(new DamageInfo(amount, damageType, DamageSourceKind.EnemyAbility, affectedByArmor, affectedByTraits));
    }

    public void ReceiveDamage(int d)
    {
        // Plain physical damage with an unknown source that bypasses both armor and traits.
        ReceiveDamage(new DamageInfo(d, DamageType.Physical, DamageSourceKind.Unknown, false, false));
    }

    public void ReceiveDamage(DamageInfo info)
    {
        if (info == null || info.amount <= 0)
            return;

        int finalDamage = GetModifiedDamageAmount(info);
        // Health never drops below zero, and the combat manager is told the damage after
        // modifiers.
        health -= finalDamage;
        if (health < 0)
            health = 0;

        CombatManager.Instance?.NotifyEnemyDamaged(finalDamage);

        // A killing blow plays no hurt visual, leaving the visuals to the death sequence.
        if (!IsDead)
            PlayTemporaryVisual(hurtVisual, hurtVisualDuration);

        Debug.Log($"[Enemy] {enemyName} received {finalDamage} dmg ({info.damageType}, {info.sourceKind}) hp={health}, armor={armor}");
    }

    public void ApplyEffect(StatusEffectInstance e)
    {
        if (e == null)
            return;

        effects.Add(e);
        CombatManager.Instance?.NotifyStatsChanged();
    }

    public void ProcessEndOfTurnEffects()
    {
        // Walks backwards so that RemoveAt doesn't shift an unvisited effect into the current
        // slot.
        for (int i = effects.Count - 1; i >= 0; i--)
        {
            var effect = effects[i];
            effect.TickEnemy(this);

            if (effect.IsExpired)
                effects.RemoveAt(i);
        }

        CombatManager.Instance?.NotifyStatsChanged();
    }

    public bool IsDead => health <= 0;

    public Vector3 GetConfiguredDropPosition()
    {
        if (dropSpawnPoint != null)
            return dropSpawnPoint.position;

        // Without a spawn point the center is dropUpOffset above the enemy. SpawnConfiguredDropsAt
        // adds the offset again, so drops appear at twice dropUpOffset, which is 0.4 with the
        // defaults.
        return transform.position + Vector3.up * dropUpOffset;
    }

    public void SpawnConfiguredDropsAt(Vector3 centerPosition)
    {
        if (guaranteedDrops == null || guaranteedDrops.Count == 0)
            return;

        for (int i = 0; i < guaranteedDrops.Count; i++)
        {
            var entry = guaranteedDrops[i];
            if (entry == null || entry.prefab == null)
                continue;

            // A count of zero or less still spawns one copy.
            int count = Mathf.Max(1, entry.count);
            for (int j = 0; j < count; j++)
            {
                // Scatters each copy in the horizontal plane within dropSpreadRadius of the
                // center.
                Vector2 offset = UnityEngine.Random.insideUnitCircle * dropSpreadRadius;
                Vector3 spawnPos = centerPosition + new Vector3(offset.x, dropUpOffset, offset.y);
                Instantiate(entry.prefab, spawnPos, Quaternion.identity);
            }
        }
    }

    public IEnumerator PlayDeathSequence()
    {
        // Runs only once per enemy.
        if (deathSequencePlayed)
            yield break;

        deathSequencePlayed = true;

        // Stopped so that a pending temporary visual can't switch back to idle during the death.
        if (visualRoutine != null)
        {
            StopCoroutine(visualRoutine);
            visualRoutine = null;
        }

        Vector3 startPos = transform.position;
        Vector3 startScale = transform.localScale;
        float elapsed = 0f;

        while (elapsed < deathDuration)
        {
            elapsed += Time.deltaTime;
            // Max guards against dividing by zero. A deathDuration of zero or less skips the loop
            // and jumps straight to the end state.
            float t = Mathf.Clamp01(elapsed / Mathf.Max(0.0001f, deathDuration));
            // Shake fades linearly while scale eases to zero. With strength 0.12 at t = 0.5, the
            // offset radius is 0.06 and the scale is half the start.
            float shake = (1f - t) * deathShakeStrength;
            transform.position = startPos + UnityEngine.Random.insideUnitSphere * shake;
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, Mathf.SmoothStep(0f, 1f, t));
            yield return null;
        }

        // Restores the original position after the shaking and leaves the enemy at zero scale with
        // every visual hidden.
        transform.position = startPos;
        transform.localScale = Vector3.zero;
        DisableAllVisuals();
    }
}

[System.Serializable]
public class EnemyDropEntry
{
    public GameObject prefab;
    public int count = 1;
}
