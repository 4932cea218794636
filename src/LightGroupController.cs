/*
 * Scales and tints a group of Lights relative to the intensity and colour each one had at Awake,
 * and can rotate their transforms to shake them. Public calls only set target values. Update eases
 * the current multiplier and tint toward those targets at frame-rate-independent rates and writes
 * them to every light. Flashes, shakes and blackouts are coroutines, and each kind keeps at most
 * one running. Flashes and blackouts both edit the same targets and save the targets they later
 * restore.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class LightGroupController : MonoBehaviour
{
    [System.Serializable]
    public class LightUnit
    {
        public Light lightRef;
        public Transform shakeTransform;

        /// <summary>
        /// Awake fills these three fields. Every later intensity, colour and rotation is computed
        /// from them.
        /// </summary>
        [HideInInspector] public float baseIntensity;
        [HideInInspector] public Color baseColor;
        [HideInInspector] public Vector3 baseLocalEuler;

        /// <summary>
        /// The rotation axis for shaking, in local Euler degrees. It is normalized before use, and
        /// a near-zero value falls back to the z axis.
        /// </summary>
        public Vector3 shakeAxes = new Vector3(0f, 0f, 1f);
    }

    [Header("Lights")]
    [SerializeField] private LightUnit[] lights;

    [Header("Blend")]
    [SerializeField] private float intensityBlendSpeed = 4f;
    [SerializeField] private float colorBlendSpeed = 5f;

    /// <summary>
    /// The multiplier scales each light's base intensity, so a value of 1 reproduces the Awake
    /// intensity.
    /// </summary>
    private float currentMultiplier = 1f;
    private float targetMultiplier = 1f;

    /// <summary>
    /// The tint is multiplied into each base colour channel by channel, so white leaves the base
    /// colour unchanged.
    /// </summary>
    private Color currentTint = Color.white;
    private Color targetTint = Color.white;

    private Coroutine shakeRoutine;
    private Coroutine pulseRoutine;
    private Coroutine overloadRoutine;

    // Targets a pulse returns to. Overlapping pulses keep the ones saved by the first.
    private bool pulseHolding;
    private float pulseReturnMultiplier;
    private Color pulseReturnTint;

    // Targets a blackout returns to. Overlapping blackouts keep the ones saved by the first.
    private bool overloadHolding;
    private float overloadReturnMultiplier;
    private Color overloadReturnTint;

    private void Awake()
    {
        // The lights array must be assigned, because this method, Update and the effects all read
        // its length without a null check.
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i].lightRef != null)
            {
                lights[i].baseIntensity = lights[i].lightRef.intensity;
                lights[i].baseColor = lights[i].lightRef.color;
            }

            if (lights[i].shakeTransform != null)
            {
                lights[i].baseLocalEuler = lights[i].shakeTransform.localEulerAngles;
            }
        }
    }

    private void Update()
    {
        // The smoothing factor 1 − e^(−speed·dt) gives the same blend per second at any frame
        // rate. At speed 4 and dt 1/60 it is about 0.064 per frame, which covers about 98% of the
        // gap after one second.
        currentMultiplier = Mathf.Lerp(
            currentMultiplier,
            targetMultiplier,
            1f - Mathf.Exp(-intensityBlendSpeed * Time.deltaTime)
        );

        currentTint = Color.Lerp(
            currentTint,
            targetTint,
            1f - Mathf.Exp(-colorBlendSpeed * Time.deltaTime)
        );

        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i].lightRef == null)
                continue;

            lights[i].lightRef.intensity = lights[i].baseIntensity * currentMultiplier;
            lights[i].lightRef.color = lights[i].baseColor * currentTint;
        }
    }

    public void SetMultiplierImmediate(float multiplier)
    {
        currentMultiplier = Mathf.Max(0f, multiplier);
        targetMultiplier = currentMultiplier;
        // Writes to the lights right away instead of waiting for the next Update.
        ApplyImmediate();
    }

    public void FadeToMultiplier(float multiplier)
    {
        targetMultiplier = Mathf.Max(0f, multiplier);
    }

    public void FadeToMultiplier(float multiplier, float customBlendSpeed)
    {
        // The blend speed stays set after this call and governs later fades too. Its minimum is
        // 0.01.
        intensityBlendSpeed = Mathf.Max(0.01f, customBlendSpeed);
        targetMultiplier = Mathf.Max(0f, multiplier);
    }

    public void SetTintImmediate(Color tint)
    {
        currentTint = tint;
        targetTint = tint;
        ApplyImmediate();
    }

    public void TintTo(Color tint)
    {
        targetTint = tint;
    }

    public void TintTo(Color tint, float customBlendSpeed)
    {
        colorBlendSpeed = Mathf.Max(0.01f, customBlendSpeed);
        targetTint = tint;
    }

    public void ReturnToBase(float intensityBlend = 4f, float colorBlend = 5f)
    {
        StopAllTransientEffects();
        intensityBlendSpeed = Mathf.Max(0.01f, intensityBlend);
        colorBlendSpeed = Mathf.Max(0.01f, colorBlend);
        targetMultiplier = 1f;
        targetTint = Color.white;
    }

    public void StopAllTransientEffects()
    {
        // Handles are cleared as well as stopped, so later calls see no running effect. The
        // holding flags are cleared only when their routine was running, so the next pulse or
        // blackout records fresh return targets.
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRoutine = null;
        }

        if (pulseRoutine != null)
        {
            StopCoroutine(pulseRoutine);
            pulseRoutine = null;
            pulseHolding = false;
        }

        if (overloadRoutine != null)
        {
            StopCoroutine(overloadRoutine);
            overloadRoutine = null;
            overloadHolding = false;
        }

        // Puts the shake transforms back at once, because a stopped ShakeRoutine never reaches its
        // own reset loop.
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i].shakeTransform != null)
                lights[i].shakeTransform.localEulerAngles = lights[i].baseLocalEuler;
        }
    }

    public void Flash(float peakMultiplier = 1.5f, float holdTime = 0.15f, float returnSpeed = 5f)
    {
        StartPulseRoutine(null, peakMultiplier, holdTime, returnSpeed);
    }

    public void FlashTint(Color tint, float peakMultiplier = 1.3f, float holdTime = 0.15f, float returnSpeed = 5f)
    {
        StartPulseRoutine(tint, peakMultiplier, holdTime, returnSpeed);
    }

    private void StartPulseRoutine(Color? tint, float peakMultiplier, float holdTime, float returnSpeed)
    {
        // The stopped routine never clears pulseHolding, so the new routine returns to the targets
        // saved by the first pulse in the chain.
        if (pulseRoutine != null)
            StopCoroutine(pulseRoutine);

        pulseRoutine = StartCoroutine(PulseRoutine(tint, peakMultiplier, holdTime, returnSpeed));
    }

    private IEnumerator PulseRoutine(Color? tint, float peakMultiplier, float holdTime, float returnSpeed)
    {
        if (!pulseHolding)
        {
            pulseHolding = true;
            // If a blackout is running, the target saved here can be one of the blackout's values
            // rather than the resting target.
            pulseReturnMultiplier = targetMultiplier;
            pulseReturnTint = targetTint;
        }

        targetMultiplier = Mathf.Max(0f, peakMultiplier);
        if (tint.HasValue)
            targetTint = tint.Value;

        // When holdTime is zero or less, the return targets replace the peak before any Update
        // runs, so the flash only changes the blend speeds.
        if (holdTime > 0f)
            yield return new WaitForSeconds(holdTime);

        // The return speed drives both the easing back and every later fade until something else
        // changes it.
        intensityBlendSpeed = Mathf.Max(0.01f, returnSpeed);
        colorBlendSpeed = Mathf.Max(0.01f, returnSpeed);

        targetMultiplier = pulseReturnMultiplier;
        targetTint = pulseReturnTint;

        pulseHolding = false;
        pulseRoutine = null;
    }

    public void Shake(float duration = 0.35f, float amplitude = 6f, float frequency = 18f)
    {
        if (shakeRoutine != null)
            StopCoroutine(shakeRoutine);

        shakeRoutine = StartCoroutine(ShakeRoutine(duration, amplitude, frequency));
    }

    private IEnumerator ShakeRoutine(float duration, float amplitude, float frequency)
    {
        float timer = 0f;

        while (timer < duration)
        {
            // The timer advances before sampling, so the first frame is already offset by
            // sin(dt·frequency). Frequency is in radians per second, so 18 is about 2.9 full
            // swings a second.
            timer += Time.deltaTime;

            float wave = Mathf.Sin(timer * frequency);

            for (int i = 0; i < lights.Length; i++)
            {
                Transform shakeTarget = lights[i].shakeTransform;
                if (shakeTarget == null)
                    continue;

                Vector3 axes = lights[i].shakeAxes.sqrMagnitude > 0.0001f
                    ? lights[i].shakeAxes.normalized
                    : Vector3.forward;

                // Example: axes (0,0,1), amplitude 6 and a wave of 1 rotate the transform +6°
                // about z from its base angles.
                Vector3 offset = axes * wave * amplitude;
                shakeTarget.localEulerAngles = lights[i].baseLocalEuler + offset;
            }

            yield return null;
        }

        for (int i = 0; i < lights.Length; i++)
        {
            Transform shakeTarget = lights[i].shakeTransform;
            if (shakeTarget == null)
                continue;

            shakeTarget.localEulerAngles = lights[i].baseLocalEuler;
        }

        shakeRoutine = null;
    }

    public void PlayOverloadBlackout(float blackoutMultiplier = 0f,
                                     float blackoutHold = 0.12f,
                                     int flickerCount = 3,
                                     float flickerOnMultiplier = 1.3f,
                                     float flickerOffMultiplier = 0.15f,
                                     float flickerStep = 0.08f,
                                     Color? overloadTint = null)
    {
        if (overloadRoutine != null)
            StopCoroutine(overloadRoutine);

        overloadRoutine = StartCoroutine(OverloadBlackoutRoutine(
            blackoutMultiplier,
            blackoutHold,
            flickerCount,
            flickerOnMultiplier,
            flickerOffMultiplier,
            flickerStep,
            overloadTint));
    }

    /// <summary>
    /// These targets are only eased toward by Update, so at low blend speeds a short flicker step
    /// may never reach its on or off value.
    /// </summary>
    private IEnumerator OverloadBlackoutRoutine(float blackoutMultiplier,
                                                float blackoutHold,
                                                int flickerCount,
                                                float flickerOnMultiplier,
                                                float flickerOffMultiplier,
                                                float flickerStep,
                                                Color? overloadTint)
    {
        if (!overloadHolding)
        {
            overloadHolding = true;
            overloadReturnMultiplier = targetMultiplier;
            overloadReturnTint = targetTint;
        }

        targetMultiplier = Mathf.Max(0f, blackoutMultiplier);
        if (overloadTint.HasValue)
            targetTint = overloadTint.Value;

        // The blackout hold is clamped to zero or more, and each flicker step to at least 0.01 s.
        // A flickerCount of zero or less skips the flicker loop.
        yield return new WaitForSeconds(Mathf.Max(0f, blackoutHold));

        for (int i = 0; i < flickerCount; i++)
        {
            targetMultiplier = flickerOnMultiplier;
            yield return new WaitForSeconds(Mathf.Max(0.01f, flickerStep));

            targetMultiplier = flickerOffMultiplier;
            yield return new WaitForSeconds(Mathf.Max(0.01f, flickerStep));
        }

        // Restores the targets recorded when the first of any overlapping blackouts started, not
        // the base values.
        targetMultiplier = overloadReturnMultiplier;
        targetTint = overloadReturnTint;

        overloadHolding = false;
        overloadRoutine = null;
    }

    /// <summary>
    /// Uses the same formula as Update's write loop, without easing.
    /// </summary>
    private void ApplyImmediate()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i].lightRef == null)
                continue;

            lights[i].lightRef.intensity = lights[i].baseIntensity * currentMultiplier;
            lights[i].lightRef.color = lights[i].baseColor * currentTint;
        }
    }
}
