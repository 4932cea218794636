/*
 * Spell card asset with display info, a mana cost, legacy damage, heal, target and status fields,
 * a list of effect assets, a rarity, an upgrade link and a per-battle use limit.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Spell/CardData", fileName = "NewSpellCard")]
public class SpellCardData : ScriptableObject
{
    public string cardId;
    public string displayName;
    [TextArea]
    public string description;

    public Sprite icon;

    public int manaCost;

    [Header("Meta")]
    public bool isNoisy;

    // legacy runtime fields still used by current system
    [Header("Legacy runtime fields")]
    public int damage;
    public int heal;
    public CardTarget target;
    public StatusEffect statusEffect;

    [Header("Drop / rarity")]
    public CardRarity rarity;

    [Header("Upgrade")]
    public SpellCardData upgradedVersion;

    public List<CardEffectData> effects = new List<CardEffectData>();
    [Header("Battle")]
    [Tooltip("Сколько раз эту карту можно использовать в одной боевке (0 = бесконечно)")]
    public int usesPerBattle = 1;

    public int weight = 100;
}
