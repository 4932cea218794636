using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One status or timed effect icon in CombatUI: the effect's sprite with its magnitude and
/// remaining turns. Without a sprite the effect's name leads the text.
/// </summary>
public class CombatEffectIconUI : MonoBehaviour
{
    public Image iconImage;
    public TMP_Text valueText;

    /// <summary>
    /// Magnitude 3 for 2 turns reads "3 (2)"; a magnitude of 0 shows the turns alone.
    /// </summary>
    public void SetData(Sprite icon, int turns, int magnitude, string displayName)
    {
        if (iconImage != null)
        {
            iconImage.sprite = icon;
            iconImage.enabled = icon != null;
        }

        if (valueText != null)
        {
            string counts = magnitude > 0 ? $"{magnitude} ({turns})" : turns.ToString();
            valueText.text = icon == null ? $"{displayName} {counts}" : counts;
        }
    }
}
