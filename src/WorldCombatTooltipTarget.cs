/*
 * Lets any world object act as a hover target with editable tooltip text, an anchor for the
 * tooltip and an optional grow-and-glow effect. Awake defaults the anchor and visual root to this
 * object and records the resting scale. Hover enter scales by hoverScale and turns on emission,
 * and hover exit restores both.
 */
using UnityEngine;

public class WorldCombatTooltipTarget : MonoBehaviour, IWorldCombatHoverTarget
{
    [Header("Tooltip")]
    [SerializeField] private string tooltipTitle = "Crystal";
    [TextArea]
    [SerializeField] private string tooltipDescription = "";

    [Header("Anchor")]
    [SerializeField] private Transform tooltipAnchor;

    [Header("Optional hover visuals")]
    [SerializeField] private Transform visualRoot;
    [SerializeField] private float hoverScale = 1.06f;
    [SerializeField] private Renderer[] highlightRenderers;

    private Vector3 baseScale;

    private void Awake()
    {
        if (tooltipAnchor == null)
            tooltipAnchor = transform;

        if (visualRoot == null)
            visualRoot = transform;

        // Captured once, so hover scaling is always relative to the scale at Awake, and exit
        // returns to it.
        baseScale = visualRoot.localScale;
    }

    public void SetTooltipText(string title, string description)
    {
        tooltipTitle = title ?? "";
        tooltipDescription = description ?? "";
    }

    public void OnHoverEnter()
    {
        if (visualRoot != null)
            visualRoot.localScale = baseScale * hoverScale;

        if (highlightRenderers == null) return;

        for (int i = 0; i < highlightRenderers.Length; i++)
        {
            var r = highlightRenderers[i];
            // Renderer.material gives this renderer its own material copy, so the glow affects
            // only this object.
            if (r == null || r.material == null) continue;
            if (!r.material.HasProperty("_EmissionColor")) continue;

            r.material.EnableKeyword("_EMISSION");
            // Emission is set to 0.45 white; exit sets it to black and disables the keyword to
            // undo it.
            r.material.SetColor("_EmissionColor", Color.white * 0.45f);
        }
    }

    public void OnHoverExit()
    {
        if (visualRoot != null)
            visualRoot.localScale = baseScale;

        if (highlightRenderers == null) return;

        for (int i = 0; i < highlightRenderers.Length; i++)
        {
            var r = highlightRenderers[i];
            if (r == null || r.material == null) continue;
            if (!r.material.HasProperty("_EmissionColor")) continue;

            r.material.SetColor("_EmissionColor", Color.black);
            r.material.DisableKeyword("_EMISSION");
        }
    }

    public string GetTooltipTitle() => tooltipTitle;
    public string GetTooltipDescription() => tooltipDescription;
    public Transform GetTooltipAnchor() => tooltipAnchor;
}
