using System;
using UnityEngine;
using System.Reflection;

/// <summary>
/// Facade over ShopManager. Gold values and events come from ShopManager, not from this component.
/// </summary>
public class EconomyManager : MonoBehaviour
{
    private static EconomyManager _instance;

    // Единый доступ ко всей экономике игры
    public static EconomyManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // If none exists in the scene, one is created and kept across scene loads.
                // AddComponent runs Awake first, which already stores the new instance.
                _instance = FindFirstObjectByType<EconomyManager>();

                // Если объект не найден, автоматически создаем его
                if (_instance == null)
                {
                    GameObject go = new GameObject("EconomyManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<EconomyManager>();
                }
            }

            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            return;
        }

        if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Событие изменения золота
    // UI и другие системы могут подпишуться на него
    public event Action<int> OnGoldChanged
    {
        add
        {
            // Handlers added while ShopManager.Instance is null are not stored anywhere, so
            // subscribe only after the ShopManager exists.
            if (ShopManager.Instance != null)
                ShopManager.Instance.OnGoldChanged += value;
        }
        remove
        {
            if (ShopManager.Instance != null)
                ShopManager.Instance.OnGoldChanged -= value;
        }
    }

    // Текущее количество денег у игрока
    public int playerGold
    {
        get
        {
            // Reports 0 gold when there is no ShopManager.
            if (ShopManager.Instance == null) return 0;
            return ShopManager.Instance.gold;
        }
    }

    // Попытка списать золото
    public bool TrySpendGold(int amount)
    {
        if (ShopManager.Instance == null) return false;
        return ShopManager.Instance.TrySpend(amount);
    }

    // Попытка получить цену предмета напрямую из самого объекта
    public int GetBuyPrice(object item)
    {
        if (item == null)
            return 0;

        Type type = item.GetType();

        // Для каждого варианта названия цены ищем сначала поле, потом свойство
        foreach (var memberName in new[] { "buyPrice", "price", "cost", "value", "basePrice" })
        {
            FieldInfo field = type.GetField(
                memberName,
                BindingFlags.Public | BindingFlags.Instance
            );

            if (field != null && TryConvertToInt(field.GetValue(item), out int fieldValue))
                return fieldValue;

            PropertyInfo property = type.GetProperty(
                memberName,
                BindingFlags.Public | BindingFlags.Instance
            );

            if (property != null && TryConvertToInt(property.GetValue(item), out int propertyValue))
                return propertyValue;
        }

        // Фоллбэк, если у предмета нет своей цены
        return 50;
    }

    // Фоллбэк цены разблокировки, если метод стоимости не передали снаружи
    public int GetUnlockPrice(object item)
    {
        // The item is not inspected; every unlock costs 50.
        return 50;
    }

    // Безопасное преобразование значения в int
    private bool TryConvertToInt(object value, out int result)
    {
        result = 0;

        if (value == null)
            return false;

        try
        {
            // Non-numeric strings, overflow and unconvertible types land in the catch and leave
            // result at 0. Floating values are rounded, e.g. 2.5 becomes 2.
            result = Convert.ToInt32(value);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
