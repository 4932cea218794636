/*
 * Shows an ingredient's sprite when one is given, and otherwise hides the image and shows fallback
 * text; either target may be left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecipeIngredientIconUI : MonoBehaviour
{
    public Image iconImage;
    public TMP_Text fallbackText;

    public void SetData(Sprite icon, string fallback)
    {
        if (iconImage != null)
        {
            iconImage.sprite = icon;
            iconImage.enabled = icon != null;
        }

        if (fallbackText != null)
        {
            fallbackText.text = icon == null ? fallback : "";
        }
    }
}
