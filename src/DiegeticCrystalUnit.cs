/*
 * A single crystal of the bar. It switches between filled and empty child visuals and travels
 * along a randomised curved path to the poses it is given. Its visual root gets an idle bob, a
 * scale pulse when fill changes, and hover scale plus emission. It can also act as a reserve unit:
 * PrepareAsReserveUnit records a home pose, TakeFromReserve detaches it, and ReturnToReserve
 * restores that pose, or destroys an unprepared unit. moveRoutine and pulseRoutine hold the
 * running coroutines, so each new request can stop the old one first.
 */
using System.Collections;
using UnityEngine;

public class DiegeticCrystalUnit : MonoBehaviour
{
    [Header("Visuals")]
    [SerializeField] private GameObject filledVisual;
    [SerializeField] private GameObject emptyVisual;
    /// <summary>
    /// Falls back to this object's own transform in Awake.
    /// </summary>
    [SerializeField] private Transform visualRoot;
    /// <summary>
    /// Their emission is switched on and off by hover.
    /// </summary>
    [SerializeField] private Renderer[] highlightRenderers;

    [Header("Move")]
    [SerializeField] private float baseMoveDuration = 0.32f;
    [SerializeField] private float arcHeight = 0.28f;
    [SerializeField] private float sideArcRandom = 0.18f;

    [Header("Pulse")]
    [SerializeField] private float pulseDuration = 0.12f;
    [SerializeField] private float pulseScale = 1.12f;
    /// <summary>
    /// Shake is applied only when the crystal becomes empty.
    /// </summary>
    [SerializeField] private float shakeStrength = 0.045f;

    [Header("Hover")]
    [SerializeField] private float hoverScale = 1.05f;

    [Header("Idle Float")]
    [SerializeField] private bool enableIdleFloat = true;
    [SerializeField] private float floatAmplitude = 0.03f;
    [SerializeField] private float floatFrequency = 1.2f;
    [SerializeField] private float floatRotationAmplitude = 2.0f;

    [Header("Debug")]
    [SerializeField] private bool verboseLogs = false;

    private Coroutine moveRoutine;
    private Coroutine pulseRoutine;
    /// <summary>
    /// Starts true to match the filled visual that Awake shows.
    /// </summary>
    private bool isFilled = true;
    private bool isHovered;
    /// <summary>
    /// Set once RefreshHover has touched renderer materials, so OnDestroy knows whether there is
    /// anything to clean up.
    /// </summary>
    private bool materialsCopied;

    /// <summary>
    /// Captured in Awake. Float, pulse, hover and reset all work relative to these values.
    /// </summary>
    private Vector3 baseScale;
    private Vector3 localVisualBasePos;
    private Quaternion localVisualBaseRot;

    /// <summary>
    /// Random phases so crystals do not bob in sync.
    /// </summary>
    private float floatSeedA;
    private float floatSeedB;

    private bool reservePrepared;
    private bool availableInReserve;
    private Vector3 reservePosition;
    private Quaternion reserveRotation;
    private Transform reserveParent;
    private bool isInCombatUI;

    public bool IsFilled => isFilled;
    public bool IsAvailableInReserve => availableInReserve;

    private void Awake()
    {
        if (visualRoot == null)
            visualRoot = transform;

        baseScale = visualRoot.localScale;
        localVisualBasePos = visualRoot.localPosition;
        localVisualBaseRot = visualRoot.localRotation;

        floatSeedA = Random.Range(0f, 100f);
        floatSeedB = Random.Range(0f, 100f);

        ApplyFilledVisual(true);
    }

    private void Update()
    {
        UpdateIdleFloat();
    }

    /// <summary>
    /// Records the current pose and parent as home. Must run before ReturnToReserve, which
    /// otherwise destroys the unit.
    /// </summary>
    public void PrepareAsReserveUnit()
    {
        reservePrepared = true;
        availableInReserve = true;
        isInCombatUI = false;

        reservePosition = transform.position;
        reserveRotation = transform.rotation;
        reserveParent = transform.parent;

        if (verboseLogs)
            Debug.Log($"[DiegeticCrystalUnit:{name}] PrepareAsReserveUnit");
    }

    /// <summary>
    /// Unparents the unit while keeping its world pose, and makes sure it is active.
    /// </summary>
    public void TakeFromReserve()
    {
        StopAllManagedCoroutines();

        availableInReserve = false;
        isInCombatUI = true;

        transform.SetParent(null, true);
        gameObject.SetActive(true);

        if (verboseLogs)
            Debug.Log($"[DiegeticCrystalUnit:{name}] TakeFromReserve -> detached from reserve parent");
    }

    public void ReturnToReserve()
    {
        StopAllManagedCoroutines();

        if (!reservePrepared)
        {
            if (verboseLogs)
                Debug.LogWarning($"[DiegeticCrystalUnit:{name}] ReturnToReserve called, but reserve was not prepared. Destroying.");

            Destroy(gameObject);
            return;
        }

        availableInReserve = true;
        isInCombatUI = false;

        transform.SetParent(reserveParent, true);
        transform.position = reservePosition;
        transform.rotation = reserveRotation;

        // Visuals are reset before returning, so a unit put back mid-pulse does not keep a scaled
        // or shaken root.
        ResetVisualLocalState();
        SetFilledImmediate(false);
        gameObject.SetActive(true);

        if (verboseLogs)
            Debug.Log($"[DiegeticCrystalUnit:{name}] ReturnToReserve -> back to reserve position");
    }

    public void SetFilledImmediate(bool filled)
    {
        isFilled = filled;
        ApplyFilledVisual(filled);
    }

    /// <summary>
    /// Does nothing if the state already matches. Otherwise the visual swaps at once and the pulse
    /// restarts.
    /// </summary>
    public void SetFilledAnimated(bool filled)
    {
        if (isFilled == filled)
            return;

        isFilled = filled;
        ApplyFilledVisual(filled);

        if (pulseRoutine != null)
            StopCoroutine(pulseRoutine);

        pulseRoutine = StartCoroutine(PulseRoutine(filled));
    }

    /// <summary>
    /// Unparents the unit and marks it as in use, then cancels any earlier move. Instant mode snaps
    /// the unit, otherwise it flies there.
    /// </summary>
    public void MoveTo(Vector3 worldPosition, Quaternion worldRotation, bool instant, float durationMultiplier = 1f, float indexDelay = 0f)
    {
        if (transform.parent != null)
            transform.SetParent(null, true);

        availableInReserve = false;
        isInCombatUI = true;

        if (moveRoutine != null)
            StopCoroutine(moveRoutine);

        if (instant)
        {
            transform.position = worldPosition;
            transform.rotation = worldRotation;
            return;
        }

        moveRoutine = StartCoroutine(MoveRoutine(worldPosition, worldRotation, durationMultiplier, indexDelay));
    }

    /// <summary>
    /// Also stops a running pulse. ReturnToReserve at the end of the flight resets the visuals.
    /// </summary>
    public void FlyToAndReturnToReserve(Transform target, float delay = 0f)
    {
        StopAllManagedCoroutines();
        moveRoutine = StartCoroutine(FlyToReserveRoutine(target, delay));
    }

    public void FlyToAndDestroy(Transform target, float delay = 0f)
    {
        StopAllManagedCoroutines();
        moveRoutine = StartCoroutine(FlyToDestroyRoutine(target, delay));
    }

    public void SetHoverVisual(bool hovered)
    {
        isHovered = hovered;
        RefreshHover();
    }

    private void ApplyFilledVisual(bool filled)
    {
        if (filledVisual != null)
            filledVisual.SetActive(filled);

        if (emptyVisual != null)
            emptyVisual.SetActive(!filled);
    }

    /// <summary>
    /// Duration example: 0.32 s base times multiplier 1.15 gives 0.368 s. A multiplier of 0.05 is
    /// clamped to 0.1, giving 0.032 s.
    /// </summary>
    private IEnumerator MoveRoutine(Vector3 targetPos, Quaternion targetRot, float durationMultiplier, float indexDelay)
    {
        if (indexDelay > 0f)
            yield return new WaitForSeconds(indexDelay);

        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;

        float duration = Mathf.Max(0.0001f, baseMoveDuration * Mathf.Max(0.1f, durationMultiplier));
        float t = 0f;

        Vector3 toTarget = targetPos - startPos;
        // side is horizontal and perpendicular to the travel direction. It falls back to
        // transform.forward for zero travel and to transform.right when the cross product is zero.
        Vector3 side = Vector3.Cross(toTarget.normalized == Vector3.zero ? transform.forward : toTarget.normalized, Vector3.up);
        if (side == Vector3.zero)
            side = transform.right;

        // The control point sits arcHeight above the midpoint, shifted a random amount sideways.
        Vector3 arc = Vector3.up * arcHeight + side * Random.Range(-sideArcRandom, sideArcRandom);
        Vector3 control = Vector3.Lerp(startPos, targetPos, 0.5f) + arc;

        // t may overshoot 1, but SmoothStep clamps it, and the exact pose is set after the loop.
        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            float eased = Mathf.SmoothStep(0f, 1f, t);

            transform.position = EvaluateQuadraticBezier(startPos, control, targetPos, eased);
            transform.rotation = Quaternion.Slerp(startRot, targetRot, eased);

            yield return null;
        }

        transform.position = targetPos;
        transform.rotation = targetRot;

        moveRoutine = null;
    }

    /// <summary>
    /// Two phases, each pulseDuration long (at least 0.01 s): the scale grows to pulseScale, then
    /// shrinks back. 0.12 gives about 0.24 s in total.
    /// </summary>
    private IEnumerator PulseRoutine(bool becameFilled)
    {
        if (visualRoot == null)
            yield break;

        Vector3 originalPos = localVisualBasePos;
        Vector3 originalScale = isHovered ? baseScale * hoverScale : baseScale;

        float half = Mathf.Max(0.01f, pulseDuration);
        float t = 0f;

        while (t < 1f)
        {
            float eased = Mathf.SmoothStep(0f, 1f, t);
            float scaleMul = Mathf.Lerp(1f, pulseScale, eased);
            Vector3 offset = becameFilled
                ? Vector3.zero
                : Random.insideUnitSphere * shakeStrength * (1f - eased);

            visualRoot.localScale = originalScale * scaleMul;
            visualRoot.localPosition = originalPos + offset;

            yield return null;
            // t advances after the yield, so the first frame is drawn at t = 0.
            t += Time.deltaTime / half;
        }

        t = 0f;

        while (t < 1f)
        {
            float eased = Mathf.SmoothStep(0f, 1f, t);
            float scaleMul = Mathf.Lerp(pulseScale, 1f, eased);
            Vector3 offset = becameFilled
                ? Vector3.zero
                : Random.insideUnitSphere * shakeStrength * (1f - eased);

            visualRoot.localScale = originalScale * scaleMul;
            visualRoot.localPosition = originalPos + offset;

            yield return null;
            t += Time.deltaTime / half;
        }

        // The hover may have changed during the pulse, so its current state picks the end scale.
        visualRoot.localScale = isHovered ? baseScale * hoverScale : baseScale;
        visualRoot.localPosition = localVisualBasePos;

        pulseRoutine = null;
    }

    private IEnumerator FlyToReserveRoutine(Transform target, float delay)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        if (target != null)
            yield return MoveAlongArc(target.position, target.rotation, 1f);

        // Runs even when target is null, so the unit still gets home after the delay.
        ReturnToReserve();
        moveRoutine = null;
    }

    private IEnumerator FlyToDestroyRoutine(Transform target, float delay)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        if (target != null)
            yield return MoveAlongArc(target.position, target.rotation, 1f);

        Destroy(gameObject);
    }

    /// <summary>
    /// Same curve as MoveRoutine but without a delay. It is run nested by the fly routines and
    /// leaves moveRoutine to them.
    /// </summary>
    private IEnumerator MoveAlongArc(Vector3 targetPos, Quaternion targetRot, float durationMultiplier)
    {
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;

        float duration = Mathf.Max(0.0001f, baseMoveDuration * Mathf.Max(0.1f, durationMultiplier));
        float t = 0f;

        Vector3 toTarget = targetPos - startPos;
        Vector3 side = Vector3.Cross(toTarget.normalized == Vector3.zero ? transform.forward : toTarget.normalized, Vector3.up);
        if (side == Vector3.zero)
            side = transform.right;

        Vector3 arc = Vector3.up * arcHeight + side * Random.Range(-sideArcRandom, sideArcRandom);
        Vector3 control = Vector3.Lerp(startPos, targetPos, 0.5f) + arc;

        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            float eased = Mathf.SmoothStep(0f, 1f, t);

            transform.position = EvaluateQuadraticBezier(startPos, control, targetPos, eased);
            transform.rotation = Quaternion.Slerp(startRot, targetRot, eased);

            yield return null;
        }

        transform.position = targetPos;
        transform.rotation = targetRot;
    }

    /// <summary>
    /// With the defaults, y moves ±0.03 at floatFrequency, x moves ±0.0105 at 0.77 of it, and z
    /// rotates ±2 degrees at 0.8 of it. The differing rates keep the motion from looking like a
    /// simple loop.
    /// </summary>
    private void UpdateIdleFloat()
    {
        if (!enableIdleFloat || visualRoot == null)
            return;

        float time = Time.time;

        float yFloat =
            Mathf.Sin((time + floatSeedA) * floatFrequency) * floatAmplitude;

        float xFloat =
            Mathf.Sin((time + floatSeedB) * floatFrequency * 0.77f) * floatAmplitude * 0.35f;

        float rotZ =
            Mathf.Sin((time + floatSeedA * 0.5f) * floatFrequency * 0.8f) * floatRotationAmplitude;

        visualRoot.localPosition = localVisualBasePos + new Vector3(xFloat, yFloat, 0f);
        visualRoot.localRotation = localVisualBaseRot * Quaternion.Euler(0f, 0f, rotZ);
    }

    /// <summary>
    /// Hover applies a scale of baseScale * hoverScale. On materials that have _EmissionColor, it
    /// turns emission on at 0.45 white, or sets it to black with the keyword off.
    /// </summary>
    private void RefreshHover()
    {
        if (visualRoot != null)
            visualRoot.localScale = isHovered ? baseScale * hoverScale : baseScale;

        if (highlightRenderers == null)
            return;

        // Set before the loop because reading Renderer.material creates per-renderer material
        // instances.
        materialsCopied = true;

        for (int i = 0; i < highlightRenderers.Length; i++)
        {
            Renderer r = highlightRenderers[i];
            if (r == null || r.material == null)
                continue;

            if (r.material.HasProperty("_EmissionColor"))
            {
                if (isHovered)
                {
                    r.material.EnableKeyword("_EMISSION");
                    r.material.SetColor("_EmissionColor", Color.white * 0.45f);
                }
                else
                {
                    r.material.SetColor("_EmissionColor", Color.black);
                    r.material.DisableKeyword("_EMISSION");
                }
            }
        }
    }

    /// <summary>
    /// Keeps the hover scale so a hovered crystal stays enlarged after a reset.
    /// </summary>
    private void ResetVisualLocalState()
    {
        if (visualRoot == null)
            return;

        visualRoot.localScale = isHovered ? baseScale * hoverScale : baseScale;
        visualRoot.localPosition = localVisualBasePos;
        visualRoot.localRotation = localVisualBaseRot;
    }

    private void OnDestroy()
    {
        // The copies Renderer.material made on hover go with this crystal.
        if (materialsCopied)
            foreach (Renderer r in highlightRenderers)
                if (r != null) Destroy(r.material);
    }

    /// <summary>
    /// Only the two tracked coroutines are stopped, and both fields are nulled.
    /// </summary>
    private void StopAllManagedCoroutines()
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }

        if (pulseRoutine != null)
        {
            StopCoroutine(pulseRoutine);
            pulseRoutine = null;
        }
    }

    /// <summary>
    /// Quadratic Bezier: at t = 0.5 it gives 0.25a + 0.5b + 0.25c, so the path peaks at half the
    /// control offset. An arcHeight of 0.28 lifts the midpoint by 0.14.
    /// </summary>
    private Vector3 EvaluateQuadraticBezier(Vector3 a, Vector3 b, Vector3 c, float t)
    {
        float u = 1f - t;
        return u * u * a + 2f * u * t * b + t * t * c;
    }
}
