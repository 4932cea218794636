/*
 * Shows one trait token in the world: it holds tooltip text for hover, animates its scale in and
 * out, and gently bobs. The row calls SetData, SetWorldPose and PlayAppear in that order after
 * spawning, and later PlayDisappearAndDestroy, while hover enter and exit arrive through the
 * hover-target interface. scaleRoutine is the one coroutine slot shared by appear and disappear,
 * so starting either stops the other. hovered decides whether target scales include hoverScale.
 */
using UnityEngine;

public class DiegeticTraitTokenView : MonoBehaviour, IWorldCombatHoverTarget
{
    [SerializeField] private Transform visualRoot;
    [Header("Animation")]
    [SerializeField] private float appearDuration = 0.18f;
    [SerializeField] private float disappearDuration = 0.14f;
    [SerializeField] private float hoverScale = 1.08f;
    [SerializeField] private bool enableIdleFloat = true;
    [SerializeField] private float floatAmplitude = 0.015f;
    [SerializeField] private float floatFrequency = 1.15f;
    [SerializeField] private float floatRotationAmplitude = 1.2f;

    [SerializeField] private Renderer[] highlightRenderers;

    private string tooltipTitle;
    private string tooltipDescription;
    /// <summary>
    /// Rest pose of visualRoot captured in Awake; scaling, hover and floating are all applied
    /// relative to these values.
    /// </summary>
    private Vector3 baseScale;
    private Vector3 baseLocalPos;
    private Quaternion baseLocalRot;
    private bool hovered;
    private bool materialsCopied;
    private Coroutine scaleRoutine;

    /// <summary>
    /// Random phase offsets from 0 to 100, so tokens spawned together do not float in step.
    /// </summary>
    private float seedA;
    private float seedB;

    private void Awake()
    {
        if (visualRoot == null)
            visualRoot = transform;

        baseScale = visualRoot.localScale;
        baseLocalPos = visualRoot.localPosition;
        baseLocalRot = visualRoot.localRotation;

        seedA = Random.Range(0f, 100f);
        seedB = Random.Range(0f, 100f);
    }

    private void Update()
    {
        // Floating only runs when visualRoot is a separate child, because writing the root's own
        // local position would move the token off the pose the row gave it.
        if (!enableIdleFloat || visualRoot == null || visualRoot == transform)
            return;

        float t = Time.time;

        float y = Mathf.Sin((t + seedA) * floatFrequency) * floatAmplitude;
        float x = Mathf.Sin((t + seedB) * floatFrequency * 0.83f) * floatAmplitude * 0.35f;
        // z is a roll angle in degrees, since Quaternion.Euler takes degrees. x sways at 0.35 of
        // the vertical amplitude and at 0.83 of the frequency.
        float z = Mathf.Sin((t + seedA * 0.4f) * floatFrequency * 0.75f) * floatRotationAmplitude;

        visualRoot.localPosition = baseLocalPos + new Vector3(x, y, 0f);
        visualRoot.localRotation = baseLocalRot * Quaternion.Euler(0f, 0f, z);
    }

    public void SetData(WorldCombatTraitData data)
    {
        tooltipTitle = data != null ? data.title ?? "" : "";
        tooltipDescription = data != null ? data.description ?? "" : "";
    }

    public void SetWorldPose(Vector3 pos, Quaternion rot, bool instant)
    {
        transform.position = pos;
        transform.rotation = rot;

        if (instant && visualRoot != null)
        {
            visualRoot.localScale = hovered ? baseScale * hoverScale : baseScale;
        }
    }

    public void PlayAppear(bool instant)
    {
        if (visualRoot == null)
            return;

        if (scaleRoutine != null)
            StopCoroutine(scaleRoutine);

        if (instant)
        {
            visualRoot.localScale = hovered ? baseScale * hoverScale : baseScale;
            return;
        }

        // Scale starts at zero and grows to the base scale, or to the hover scale if the token is
        // already hovered.
        visualRoot.localScale = Vector3.zero;
        scaleRoutine = StartCoroutine(ScaleRoutine(Vector3.zero, hovered ? baseScale * hoverScale : baseScale, appearDuration));
    }

    public void PlayDisappearAndDestroy(bool instant)
    {
        if (scaleRoutine != null)
            StopCoroutine(scaleRoutine);

        if (instant || visualRoot == null)
        {
            Destroy(gameObject);
            return;
        }

        scaleRoutine = StartCoroutine(DisappearRoutine());
    }

    public void OnHoverEnter()
    {
        hovered = true;
        RefreshHover();
    }

    public void OnHoverExit()
    {
        hovered = false;
        RefreshHover();
    }

    public string GetTooltipTitle() => tooltipTitle;
    public string GetTooltipDescription() => tooltipDescription;
    public Transform GetTooltipAnchor() => transform;

    private System.Collections.IEnumerator DisappearRoutine()
    {
        Vector3 from = visualRoot.localScale;
        Vector3 to = Vector3.zero;

        float t = 0f;
        // Clamped so a zero duration does not divide by zero; t then passes 1 on the first frame.
        // Starting from the current scale lets a token cut off mid-appear shrink from where it
        // was.
        float dur = Mathf.Max(0.0001f, disappearDuration);

        while (t < 1f)
        {
            t += Time.deltaTime / dur;
            float k = Mathf.SmoothStep(0f, 1f, t);
            visualRoot.localScale = Vector3.Lerp(from, to, k);
            yield return null;
        }

        Destroy(gameObject);
    }

    private System.Collections.IEnumerator ScaleRoutine(Vector3 from, Vector3 to, float duration)
    {
        float t = 0f;
        float dur = Mathf.Max(0.0001f, duration);

        while (t < 1f)
        {
            // t is normalised progress. At 0.18 seconds and 60 frames per second it grows by about
            // 0.093 per frame and ends after about 11 frames, and SmoothStep clamps any overshoot
            // past 1.
            t += Time.deltaTime / dur;
            float k = Mathf.SmoothStep(0f, 1f, t);
            visualRoot.localScale = Vector3.Lerp(from, to, k);
            yield return null;
        }

        visualRoot.localScale = to;
        // Clearing the handle marks that no animation is running, so later calls skip
        // StopCoroutine.
        scaleRoutine = null;
    }

    private void RefreshHover()
    {
        if (visualRoot != null)
        {
            visualRoot.localScale = hovered ? baseScale * hoverScale : baseScale;
        }

        if (highlightRenderers == null) return;
        // Set before touching Renderer.material, so OnDestroy knows material copies may exist.
        materialsCopied = true;

        for (int i = 0; i < highlightRenderers.Length; i++)
        {
            Renderer r = highlightRenderers[i];
            if (r == null || r.material == null) continue;
            // Renderers whose material has no emission property are left alone.
            if (!r.material.HasProperty("_EmissionColor")) continue;

            if (hovered)
            {
                r.material.EnableKeyword("_EMISSION");
                r.material.SetColor("_EmissionColor", Color.white * 0.4f);
            }
            else
            {
                r.material.SetColor("_EmissionColor", Color.black);
                r.material.DisableKeyword("_EMISSION");
            }
        }
    }

    private void OnDestroy()
    {
        // The copies Renderer.material made on hover go with this token.
        if (materialsCopied)
            foreach (Renderer r in highlightRenderers)
                if (r != null) Destroy(r.material);
    }
}
