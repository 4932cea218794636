/*
 * Drives a renderer's emission color, and optionally linked lights, from a current color and
 * intensity that Update eases toward a target each frame. The target comes from the idle animation
 * (the base, or a hue-cycling rainbow, optionally pulsed) or from public calls that set it
 * directly and switch idle off. PlayTemporaryOverride runs a coroutine that writes the current
 * values itself to fade into an override color, hold it, and fade back to the base. SetImmediate,
 * AnimateTo, ReturnToBase, RestoreSavedDefault and PlayTemporaryOverride stop that coroutine
 * first. RestoreSavedDefault brings back the base captured in Awake or by
 * CaptureCurrentBaseAsDefault.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class MagicGlowController : MonoBehaviour
{
    public enum GlowIdleMode
    {
        None,
        Solid,
        Rainbow
    }

    [Header("Renderer")]
    [SerializeField] private Renderer targetRenderer;
    [SerializeField] private string emissionColorProperty = "_EmissionColor";

    [Header("Optional linked lights")]
    [SerializeField] private Light[] linkedLights;
    [SerializeField] private bool syncLightColorWithEmission = true;
    [SerializeField] private bool syncLightIntensityWithEmission = true;
    [SerializeField] private float lightIntensityMultiplier = 1f;

    [Header("Default state")]
    [SerializeField] private Color baseColor = Color.cyan;
    [SerializeField, Min(0f)] private float baseIntensity = 1.5f;

    [Header("Idle animation")]
    [SerializeField] private bool playIdleOnStart = true;
    [SerializeField] private GlowIdleMode idleMode = GlowIdleMode.Rainbow;
    [SerializeField] private float idleSpeed = 1f;

    [Header("Pulse")]
    [SerializeField] private bool usePulse = true;
    [SerializeField, Min(0f)] private float pulseAmplitude = 0.25f;
    [SerializeField, Min(0.01f)] private float pulseFrequency = 1.25f;

    [Header("Rainbow")]
    [SerializeField, Range(0f, 1f)] private float rainbowSaturation = 0.9f;
    [SerializeField, Range(0f, 1f)] private float rainbowValue = 1f;

    [Header("Smoothing")]
    [SerializeField] private float blendSpeed = 6f;

    private MaterialPropertyBlock propertyBlock;
    private Coroutine temporaryOverrideRoutine;

    private Color currentColor;
    private float currentIntensity;

    private Color targetColor;
    private float targetIntensity;

    private bool idleEnabled;

    /// <summary>
    /// This is the snapshot used by RestoreSavedDefault. Awake captures the inspector base, so the
    /// captured flag is already true once Awake has run.
    /// </summary>
    private Color savedDefaultColor;
    private float savedDefaultIntensity;
    private bool savedDefaultCaptured;

    public Color CurrentColor => currentColor;
    public float CurrentIntensity => currentIntensity;
    public Color TargetColor => targetColor;
    public float TargetIntensity => targetIntensity;

    /// <summary>
    /// In the editor, fills empty references from this object and from its children, inactive
    /// lights included.
    /// </summary>
    private void Reset()
    {
        if (targetRenderer == null)
        {
            targetRenderer = GetComponent<Renderer>();
        }

        if (linkedLights == null || linkedLights.Length == 0)
        {
            linkedLights = GetComponentsInChildren<Light>(true);
        }
    }

    private void Awake()
    {
        if (targetRenderer == null)
        {
            targetRenderer = GetComponent<Renderer>();
        }

        propertyBlock = new MaterialPropertyBlock();

        currentColor = baseColor;
        currentIntensity = baseIntensity;
        targetColor = baseColor;
        targetIntensity = baseIntensity;

        savedDefaultColor = baseColor;
        savedDefaultIntensity = baseIntensity;
        savedDefaultCaptured = true;
    }

    private void Start()
    {
        // Idle starts from playIdleOnStart, replacing any idle flag set on this component before
        // Start.
        idleEnabled = playIdleOnStart;
        ApplyEmission(currentColor, currentIntensity);
    }

    private void Update()
    {
        UpdateIdleTargets();

        // This exponential ease does not depend on frame rate. With blendSpeed 6 and a 1/60 s
        // frame, t = 1 - e^-0.1 ≈ 0.095, so about 9.5% of the remaining gap closes each frame. A
        // blendSpeed of 0 gives t = 0 and freezes the values.
        float t = 1f - Mathf.Exp(-blendSpeed * Time.deltaTime);
        currentColor = Color.Lerp(currentColor, targetColor, t);
        currentIntensity = Mathf.Lerp(currentIntensity, targetIntensity, t);

        ApplyEmission(currentColor, currentIntensity);
    }

    private void UpdateIdleTargets()
    {
        if (!idleEnabled)
        {
            return;
        }

        // Scaled time multiplied by idleSpeed drives both the hue and the pulse phase.
        float time = Time.time * idleSpeed;

        Color idleColor = baseColor;
        float idleIntensity = baseIntensity;

        switch (idleMode)
        {
            // None and Solid both give the base color and intensity.
            case GlowIdleMode.None:
                idleColor = baseColor;
                idleIntensity = baseIntensity;
                break;

            case GlowIdleMode.Solid:
                idleColor = baseColor;
                idleIntensity = baseIntensity;
                break;

            case GlowIdleMode.Rainbow:
                // At idleSpeed 1 the hue wraps once every 1 / 0.15 ≈ 6.7 seconds.
                float hue = Mathf.Repeat(time * 0.15f, 1f);
                idleColor = Color.HSVToRGB(hue, rainbowSaturation, rainbowValue);
                idleIntensity = baseIntensity;
                break;
        }

        if (usePulse)
        {
            // The sine is mapped to 0..1 and then to ±pulseAmplitude. With base 1.5, amplitude
            // 0.25 and frequency 1.25, intensity swings between 1.25 and 1.75 about 1.25 times a
            // second at idleSpeed 1.
            float pulse01 = (Mathf.Sin(time * pulseFrequency * Mathf.PI * 2f) + 1f) * 0.5f;
            float pulseOffset = Mathf.Lerp(-pulseAmplitude, pulseAmplitude, pulse01);
            idleIntensity += pulseOffset;
        }

        targetColor = idleColor;
        // Clamping means an amplitude larger than the base intensity flattens at 0 instead of
        // going negative.
        targetIntensity = Mathf.Max(0f, idleIntensity);
    }

    /// <summary>
    /// Reads the renderer's existing block before setting the emission entry, so other per-renderer
    /// overrides in it are kept; emission is the color scaled by intensity. Lights receive the
    /// unscaled color and intensity times lightIntensityMultiplier.
    /// </summary>
    private void ApplyEmission(Color color, float intensity)
    {
        if (targetRenderer != null)
        {
            targetRenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetColor(emissionColorProperty, color * intensity);
            targetRenderer.SetPropertyBlock(propertyBlock);
        }

        if (linkedLights == null)
        {
            return;
        }

        for (int i = 0; i < linkedLights.Length; i++)
        {
            Light light = linkedLights[i];
            if (light == null)
            {
                continue;
            }

            if (syncLightColorWithEmission)
            {
                light.color = color;
            }

            if (syncLightIntensityWithEmission)
            {
                light.intensity = intensity * lightIntensityMultiplier;
            }
        }
    }

    /// <summary>
    /// Stores baseColor and baseIntensity as they stand now, not the values currently displayed.
    /// </summary>
    public void CaptureCurrentBaseAsDefault()
    {
        savedDefaultColor = baseColor;
        savedDefaultIntensity = baseIntensity;
        savedDefaultCaptured = true;
    }

    /// <summary>
    /// Snaps the current, target and base values to the saved default without easing and applies
    /// them at once.
    /// </summary>
    public void RestoreSavedDefault(bool restoreIdle = true)
    {
        if (!savedDefaultCaptured)
        {
            return;
        }

        StopTemporaryOverride();

        baseColor = savedDefaultColor;
        baseIntensity = savedDefaultIntensity;
        idleEnabled = restoreIdle;

        currentColor = baseColor;
        currentIntensity = baseIntensity;
        targetColor = baseColor;
        targetIntensity = baseIntensity;

        ApplyEmission(currentColor, currentIntensity);
    }

    /// <summary>
    /// Changes the base only. With idle on, the next idle update reads the new base; otherwise the
    /// target moves to it and Update eases there. A running override is left alone, and because its
    /// fade-out reads the base after the hold, it returns to the new base.
    /// </summary>
    public void SetBaseState(Color color, float intensity)
    {
        baseColor = color;
        baseIntensity = Mathf.Max(0f, intensity);

        if (!idleEnabled)
        {
            targetColor = baseColor;
            targetIntensity = baseIntensity;
        }
    }

    /// <summary>
    /// Turning idle off points the target at the base, so Update eases back from wherever the
    /// animation left the values.
    /// </summary>
    public void SetIdleEnabled(bool enabled)
    {
        idleEnabled = enabled;

        if (!enabled)
        {
            targetColor = baseColor;
            targetIntensity = baseIntensity;
        }
    }

    public void SetIdleMode(GlowIdleMode mode)
    {
        idleMode = mode;
    }

    /// <summary>
    /// Applies the values without easing and turns idle off; they hold until another call changes
    /// the target.
    /// </summary>
    public void SetImmediate(Color color, float intensity)
    {
        StopTemporaryOverride();

        idleEnabled = false;
        currentColor = color;
        currentIntensity = Mathf.Max(0f, intensity);
        targetColor = currentColor;
        targetIntensity = currentIntensity;

        ApplyEmission(currentColor, currentIntensity);
    }

    /// <summary>
    /// The change is eased by Update's blend over the following frames, not over a fixed duration.
    /// </summary>
    public void AnimateTo(Color color, float intensity)
    {
        StopTemporaryOverride();
        idleEnabled = false;
        targetColor = color;
        targetIntensity = Mathf.Max(0f, intensity);
    }

    public void ReturnToBase(bool restoreIdle = true)
    {
        StopTemporaryOverride();
        idleEnabled = restoreIdle;
        targetColor = baseColor;
        targetIntensity = baseIntensity;
    }

    /// <summary>
    /// Replaces any running override. The default fades are 0.15 s in and 0.25 s out, both on
    /// scaled time.
    /// </summary>
    public void PlayTemporaryOverride(Color color, float intensity, float holdDuration, float fadeIn = 0.15f, float fadeOut = 0.25f, bool resumeIdleAfter = true)
    {
        StopTemporaryOverride();
        temporaryOverrideRoutine = StartCoroutine(
            TemporaryOverrideRoutine(color, intensity, holdDuration, fadeIn, fadeOut, resumeIdleAfter)
        );
    }

    private System.Collections.IEnumerator TemporaryOverrideRoutine(
        Color overrideColor,
        float overrideIntensity,
        float holdDuration,
        float fadeIn,
        float fadeOut,
        bool resumeIdleAfter)
    {
        // Idle is remembered and paused so UpdateIdleTargets cannot move the target. Update still
        // runs its blend, but coroutines resume after Update, so the value written here is the one
        // kept each frame.
        bool previousIdle = idleEnabled;

        idleEnabled = false;

        Color startColor = currentColor;
        float startIntensity = currentIntensity;

        // The floor stops a zero or negative fadeIn from dividing by zero; the loop then completes
        // in one frame.
        float inTime = Mathf.Max(0.0001f, fadeIn);
        float timer = 0f;

        while (timer < inTime)
        {
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / inTime);

            currentColor = Color.Lerp(startColor, overrideColor, t);
            currentIntensity = Mathf.Lerp(startIntensity, overrideIntensity, t);

            ApplyEmission(currentColor, currentIntensity);
            yield return null;
        }

        currentColor = overrideColor;
        currentIntensity = overrideIntensity;
        ApplyEmission(currentColor, currentIntensity);
        // The hold writes nothing itself, so Update's smoothing must aim at the override too.
        targetColor = overrideColor;
        targetIntensity = overrideIntensity;

        // The hold uses scaled time, so a timeScale of 0 pauses it. A hold of 0 or less goes
        // straight to the fade-out.
        if (holdDuration > 0f)
        {
            yield return new WaitForSeconds(holdDuration);
        }

        // The base is read after the hold, so a SetBaseState call made during the hold changes
        // where the fade returns.
        Color returnColor = baseColor;
        float returnIntensity = baseIntensity;

        float outTime = Mathf.Max(0.0001f, fadeOut);
        timer = 0f;

        while (timer < outTime)
        {
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / outTime);

            currentColor = Color.Lerp(overrideColor, returnColor, t);
            currentIntensity = Mathf.Lerp(overrideIntensity, returnIntensity, t);

            ApplyEmission(currentColor, currentIntensity);
            yield return null;
        }

        currentColor = returnColor;
        currentIntensity = returnIntensity;
        ApplyEmission(currentColor, currentIntensity);

        // With resumeIdleAfter, idle goes back to its pre-override value. Otherwise idle stays off
        // and the target rests on the base.
        idleEnabled = resumeIdleAfter ? previousIdle : false;

        targetColor = baseColor;
        targetIntensity = baseIntensity;

        // A cleared handle means no override is running, so a later StopTemporaryOverride does
        // nothing.
        temporaryOverrideRoutine = null;
    }

    private void StopTemporaryOverride()
    {
        if (temporaryOverrideRoutine != null)
        {
            StopCoroutine(temporaryOverrideRoutine);
            temporaryOverrideRoutine = null;
        }
    }
}
