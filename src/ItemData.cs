using UnityEngine;

[CreateAssetMenu(menuName = "Ritual/ItemData", fileName = "NewItemData")]
public class ItemData : ScriptableObject
{
    public string id;               // unique id, e.g. "candle_large", "goat_skull"
    public string displayName;
    public Sprite icon;             // small icon for UI
    [Tooltip("Список тегов, которые участвуют в рецептах")]
    public string[] tags;

    public GameObject prefab; // optional fallback display prefab

    [Header("Default economics (used if EconomyManager has no override)")]
    public int basePrice = 10; // fallback price if SO not found
}
