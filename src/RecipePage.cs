using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Компонент для предметов "страниц рецептов".
/// Хранит ссылку на RecipeData.
/// </summary>
[RequireComponent(typeof(DraggableObject))]
public class RecipePage : MonoBehaviour
{
    /// <summary>
    /// DraggableObject is added automatically by RequireComponent, so every page can be dragged.
    /// </summary>
    [Tooltip("Ссылка на ScriptableObject с рецептом")]
    public RecipeData recipe;

    [Tooltip("Если true — страница расходуется (удаляется) после добавления в книгу")]
    public bool consumeOnUse = true;
}
