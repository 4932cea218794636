/*
 * Base asset type whose subclasses apply one card effect during combat.
 */
using UnityEngine;

public abstract class CardEffectData : ScriptableObject
{
    public abstract void Execute(CombatManager combat, CardRuntime runtime);
}
