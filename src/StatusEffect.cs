/*
 * Asset data for one status effect: its icon, type, displayed name, strength value and duration in
 * turns.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Status/StatusEffect", fileName = "NewStatusEffect")]
public class StatusEffect : ScriptableObject
{
    public Sprite icon;
    public StatusEffectType type;
    [Tooltip("Мощность эффекта (например урон в случае Burn)")]
    public int magnitude;
    public string displayName = "Effect";
    [Tooltip("Длительность в ходах")]
    public int duration = 1;
}
