using TMPro;
using UnityEngine;

/// <summary>
/// A spell card in the world. Its prefab also carries DraggableObject, Rigidbody and Collider, so
/// the player can carry it to the spell pedestal or the card vendor's hand. UpdateVisuals redraws
/// the card after cardData changes.
/// </summary>
public class CardItem : MonoBehaviour
{
    [Header("Data")]
    public SpellCardData cardData;

    [Header("Visuals")]
    public TMP_Text titleText;
    public TMP_Text manaText;
    public SpriteRenderer artRenderer;

    private void Start()
    {
        UpdateVisuals();
    }

    /// <summary>
    /// Without cardData the texts are blank and the art is hidden.
    /// </summary>
    public void UpdateVisuals()
    {
        if (titleText != null)
            titleText.text = cardData != null ? cardData.displayName ?? "" : "";

        if (manaText != null)
            manaText.text = cardData != null ? cardData.manaCost.ToString() : "";

        if (artRenderer != null)
        {
            artRenderer.sprite = cardData != null ? cardData.icon : null;
            artRenderer.enabled = artRenderer.sprite != null;
        }
    }
}
