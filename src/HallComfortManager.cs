using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Один уровень визуальной подтяжки зала.
/// 1 элемент = 1 купленный уровень комфорта.
/// </summary>
[System.Serializable]
public class HallComfortLevelVisual
{
    /// <summary>
    /// Entry i is shown once comfortLevel is greater than i.
    /// </summary>
    public string levelName;
    public List<GameObject> objectsToEnable = new List<GameObject>();
}

/// <summary>
/// Простой глобальный менеджер комфорта зала.
/// Модель: каждый купленный уровень комфорта добавляет bonusPerLevel к награде.
///
/// Синглтон на общую сумму зала:
/// 1) дает бонус к итоговой награде
/// 2) включает визуальные элементы по мере покупки комфорта
/// </summary>
public class HallComfortManager : MonoBehaviour
{
    [Header("Comfort settings")]
    [Tooltip("Сколько бонуса к награде даёт каждый уровень комфорта")]
    [Range(0f, 10f)]
    public float bonusPerLevel = 1f;

    [Header("Visual upgrades")]
    [Tooltip("Каждый элемент списка = один купленный уровень зала")]
    public List<HallComfortLevelVisual> levelVisuals = new List<HallComfortLevelVisual>();

    // глобальная текущая сумма зала
    [SerializeField]
    private int comfortLevel = 0;

    // доступ к менеджеру
    public static HallComfortManager Instance { get; private set; }

    // вызывается при загрузке сцены
    private void Awake()
    {
        // если синглтон уже есть и это не он - удаляем дубликат
        if (Instance != null && Instance != this)
        {
            // The duplicate is destroyed before ApplyVisuals, so only the kept instance toggles
            // objects.
            Destroy(gameObject);
            return;
        }

        // сохраняем текущий объект как синглтон
        Instance = this;

        // при старте включаем только те объекты, которые должны быть активны
        ApplyVisuals();
    }

    // возвращает бонус к награде
    public float GetHallComfortBonus()
    {
        return comfortLevel * bonusPerLevel;
    }

    // возвращает текущую сумму зала
    public int GetComfortLevel()
    {
        return comfortLevel;
    }

    // повышает сумму зала на один купленный уровень
    public bool TryUpgradeComfortLevel()
    {
        // With an empty levelVisuals list this is never true, so upgrades are unlimited.
        if (HasReachedVisualMax())
        {
            Debug.Log("[HallComfortManager] Max comfort level reached.");
            return false;
        }

        comfortLevel++;
        ApplyVisuals();

        Debug.Log($"[HallComfortManager] Comfort upgraded to level {comfortLevel}");
        return true;
    }

    // принудительно ставит уровень комфорта
    public void SetComfortLevel(int newLevel)
    {
        // Negatives become 0. When visuals exist, the level is capped at their count, e.g. 7 with
        // 4 visuals becomes 4.
        comfortLevel = Mathf.Max(0, newLevel);

        if (levelVisuals != null && levelVisuals.Count > 0)
        {
            comfortLevel = Mathf.Clamp(comfortLevel, 0, levelVisuals.Count);
        }

        ApplyVisuals();
    }

    // проверка, достигнут ли последний визуальный уровень
    public bool HasReachedVisualMax()
    {
        return levelVisuals != null && levelVisuals.Count > 0 && comfortLevel >= levelVisuals.Count;
    }

    // включает/выключает визуалы под текущий комфорт
    private void ApplyVisuals()
    {
        if (levelVisuals == null)
            return;

        for (int i = 0; i < levelVisuals.Count; i++)
        {
            // Level 2 enables entries 0 and 1 and disables the rest. An object listed under
            // several levels ends with the state of the last entry containing it.
            bool shouldBeActive = i < comfortLevel;
            HallComfortLevelVisual levelVisual = levelVisuals[i];

            if (levelVisual == null || levelVisual.objectsToEnable == null)
                continue;

            for (int j = 0; j < levelVisual.objectsToEnable.Count; j++)
            {
                GameObject go = levelVisual.objectsToEnable[j];

                if (go != null)
                    go.SetActive(shouldBeActive);
            }
        }
    }
}
