/*
 * Shows a tooltip panel with a title and description and keeps it next to a screen point or a
 * world object. Awake fills in the canvas, root and main camera and hides the panel. Callers then
 * use Show, and one of the Follow methods to place the panel.
 */
using UnityEngine;
using TMPro;

public class WorldCombatTooltip : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private RectTransform root;
    [SerializeField] private Canvas canvas;

    [Header("Texts")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;

    [Header("Follow")]
    [SerializeField] private Vector2 screenOffset = new Vector2(22f, -18f);

    private Camera cam;

    private void Awake()
    {
        if (canvas == null)
            canvas = GetComponentInParent<Canvas>();

        if (root == null)
            root = transform as RectTransform;

        cam = Camera.main;
        HideImmediate();
    }

    public void Show(string title, string description)
    {
        if (titleText != null) titleText.text = title ?? "";
        if (descriptionText != null) descriptionText.text = description ?? "";
        if (root != null) root.gameObject.SetActive(true);
    }

    public void HideImmediate()
    {
        if (root != null)
            root.gameObject.SetActive(false);
    }

    public void FollowScreenPoint(Vector2 screenPoint)
    {
        if (root == null || canvas == null) return;

        Vector2 p = screenPoint + screenOffset;

        // An overlay canvas places UI in screen pixels, so the point can be used as the position
        // directly. Other modes convert through the canvas camera into a point local to the canvas
        // rectangle.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            root.position = p;
            return;
        }

        RectTransform canvasRect = canvas.transform as RectTransform;
        if (canvasRect == null) return;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            p,
            canvas.worldCamera,
            out Vector2 localPoint
        );

        root.localPosition = localPoint;
    }

    public void FollowWorldTarget(Transform target)
    {
        if (target == null) return;

        // The main camera is looked up again if none was found in Awake.
        if (cam == null)
            cam = Camera.main;

        if (cam == null) return;

        Vector3 screen = cam.WorldToScreenPoint(target.position);
        FollowScreenPoint(screen);
    }
}
