using UnityEngine;

/// <summary>
/// Recipe asset referenced by RecipePage.
/// </summary>
public class RecipeData : ScriptableObject
{
}
