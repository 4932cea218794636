/*
 * An in-world combat button that slides between a hidden transform and a shown transform, and on
 * click forwards to CombatManager's end-turn or dagger attack. The presenter drives
 * SetInteractable on each refresh, while the hover and click interfaces are driven from outside.
 * Scale and emission highlight both come from the interactable and hovered flags, and every change
 * to either flag recalculates both.
 */
using UnityEngine;

public class DiegeticCombatButton : MonoBehaviour, IWorldCombatHoverTarget, IWorldCombatClickable
{
    [Header("Action")]
    [SerializeField] private DiegeticCombatButtonAction actionType;

    [Header("Positions")]
    [SerializeField] private Transform hiddenPose;
    [SerializeField] private Transform shownPose;

    [Header("Visual")]
    [SerializeField] private Transform visualRoot;
    [SerializeField] private Renderer[] highlightRenderers;
    [SerializeField] private Collider clickCollider;

    [Header("Tooltip")]
    [SerializeField] private string tooltipTitle = "Action";
    [SerializeField] private string tooltipDescription = "";

    [Header("Animation")]
    [SerializeField] private float moveDuration = 0.30f;
    [SerializeField] private float hoverScale = 1.08f;
    [SerializeField] private float disabledScale = 0.94f;

    /// <summary>
    /// Holds the running move coroutine so it can be stopped before a new move starts, which keeps
    /// two moves from fighting over the transform.
    /// </summary>
    private Coroutine moveRoutine;
    private bool interactable = true;
    private bool hovered = false;
    /// <summary>
    /// Captured once in Awake. The hover and disabled multipliers always apply to this value, so
    /// they never compound.
    /// </summary>
    private Vector3 baseScale;


    /// <summary>
    /// Falls back to this object's transform and to a child collider when none is assigned, then
    /// snaps the button to its hidden pose.
    /// </summary>
    private void Awake()
    {
        if (visualRoot == null)
            visualRoot = transform;

        if (clickCollider == null)
            clickCollider = GetComponentInChildren<Collider>();

        baseScale = visualRoot.localScale;

        if (hiddenPose != null)
        {
            transform.position = hiddenPose.position;
            transform.rotation = hiddenPose.rotation;
        }
        
    }

    public void ShowAnimated(bool instant)
    {
        Debug.Log($"[DiegeticCombatButton:{name}] ShowAnimated instant={instant}");
        if (shownPose == null)
            return;

        MoveToPose(shownPose, instant);
    }

    public void HideAnimated(bool instant)
    {
        Debug.Log($"[DiegeticCombatButton:{name}] HideAnimated instant={instant}");
        if (hiddenPose == null)
            return;

        MoveToPose(hiddenPose, instant);
    }

    public void SetInteractable(bool value)
    {
        interactable = value;

        // IMPORTANTE:
        // não desligar o collider inteiro para preservar detecção por cursor/raycast.
        // O consumo de clique é ignorado via CanClick/Click checks.
        if (clickCollider != null)
            clickCollider.enabled = true;

        // Scale and highlight both depend on interactable, so both are recalculated here.
        RefreshScale();
        RefreshHighlight();
    }

    // -------------------------
    // IWorldCombatClickable
    // -------------------------
    public bool CanClick()
    {
        return interactable;
    }

    public void Click()
    {
        // Checked again here so a click that does not go through CanClick still does nothing while
        // the button is disabled.
        if (!interactable)
            return;

        switch (actionType)
        {
            case DiegeticCombatButtonAction.EndTurn:
                // Does nothing when no manager instance exists.
                CombatManager.Instance?.EndPlayerTurn();
                break;

            case DiegeticCombatButtonAction.Dagger:
                CombatManager.Instance?.PlayerDaggerAttack();
                break;
        }
    }

    // -------------------------
    // IWorldCombatHoverTarget
    // -------------------------
    public void OnHoverEnter()
    {
        hovered = true;
        RefreshScale();
        RefreshHighlight();
    }

    public void OnHoverExit()
    {
        hovered = false;
        RefreshScale();
        RefreshHighlight();
    }

    public string GetTooltipTitle() => tooltipTitle;

    public string GetTooltipDescription() => tooltipDescription;

    public Transform GetTooltipAnchor() => transform;

    /// <summary>
    /// A new move stops any running one. Instant moves snap straight to the pose; otherwise a
    /// coroutine eases from wherever the button currently is.
    /// </summary>
    private void MoveToPose(Transform pose, bool instant)
    {
        if (pose == null)
            return;

        if (moveRoutine != null)
            StopCoroutine(moveRoutine);

        if (instant)
        {
            transform.position = pose.position;
            transform.rotation = pose.rotation;
            return;
        }

        moveRoutine = StartCoroutine(MoveRoutine(pose.position, pose.rotation));
    }

    /// <summary>
    /// t advances by deltaTime divided by the duration, so 0.30 s at 60 fps takes about 18 frames.
    /// The 0.0001 floor prevents division by zero. The final assignments correct the overshoot when
    /// t passes 1.
    /// </summary>
    private System.Collections.IEnumerator MoveRoutine(Vector3 targetPos, Quaternion targetRot)
    {
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;

        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(0.0001f, moveDuration);
            float eased = Mathf.SmoothStep(0f, 1f, t);

            transform.position = Vector3.Lerp(startPos, targetPos, eased);
            transform.rotation = Quaternion.Slerp(startRot, targetRot, eased);

            yield return null;
        }

        transform.position = targetPos;
        transform.rotation = targetRot;
        moveRoutine = null;
    }

    /// <summary>
    /// Disabled takes priority over hovered. With a base scale of 1, that gives 0.94 when disabled,
    /// 1.08 when hovered, and 1 otherwise.
    /// </summary>
    private void RefreshScale()
    {
        if (visualRoot == null)
            return;

        if (!interactable)
        {
            visualRoot.localScale = baseScale * disabledScale;
            return;
        }

        if (hovered)
        {
            visualRoot.localScale = baseScale * hoverScale;
            return;
        }

        visualRoot.localScale = baseScale;
    }

    /// <summary>
    /// Emission is half-intensity white only while the button is hovered and interactable; every
    /// other case sets black and turns the _EMISSION keyword off. Reading Renderer.material gives
    /// each renderer its own material instance.
    /// </summary>
    private void RefreshHighlight()
    {
        if (highlightRenderers == null)
            return;

        // Quando hover sai, volta ao EmissionColor = black.
        Color targetEmission = Color.black;

        if (!interactable)
        {
            targetEmission = Color.black;
        }
        else if (hovered)
        {
            targetEmission = Color.white * 0.5f;
        }

        for (int i = 0; i < highlightRenderers.Length; i++)
        {
            Renderer r = highlightRenderers[i];
            if (r == null || r.material == null)
                continue;

            // Renderers whose material has no _EmissionColor property are left unchanged.
            if (r.material.HasProperty("_EmissionColor"))
            {
                if (hovered && interactable)
                {
                    r.material.EnableKeyword("_EMISSION");
                }
                else if (targetEmission == Color.black)
                {
                    r.material.DisableKeyword("_EMISSION");
                }

                r.material.SetColor("_EmissionColor", targetEmission);
            }
        }
    }
}
