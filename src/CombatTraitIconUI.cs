using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One enemy weakness or resistance icon in CombatUI. Without a sprite the damage type's name is
/// shown instead.
/// </summary>
public class CombatTraitIconUI : MonoBehaviour
{
    public Image iconImage;
    public TMP_Text fallbackText;

    public void SetData(Sprite icon, string fallback)
    {
        if (iconImage != null)
        {
            iconImage.sprite = icon;
            // A null sprite would draw a plain rectangle, so the Image is hidden instead.
            iconImage.enabled = icon != null;
        }

        if (fallbackText != null)
            fallbackText.text = icon == null ? fallback : "";
    }
}
