/*
 * Scrolls a ScrollRect to the top on request, falling back to the component on the same object
 * when none is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectResetOnShow : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect;

    private void Awake()
    {
        if (scrollRect == null)
            scrollRect = GetComponent<ScrollRect>();
    }

    public void ResetToTop()
    {
        if (scrollRect == null)
            return;

        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 1f;

        // Set again after the layout rebuild, because a new content size can move the position.
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        scrollRect.verticalNormalizedPosition = 1f;
    }
}
