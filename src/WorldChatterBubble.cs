using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// Floating world-space comic-style bubble: rises, fades out, then destroys itself.
/// Instantiate bubblePrefab and call <see cref="Play"/> with the visitor's line.
/// </summary>
public class WorldChatterBubble : MonoBehaviour
{
    [Header("References")]
    public TMP_Text label;
    [Header("Animation")]
    public float riseDistance = 0.55f;
    public float riseDuration = 2.2f;
    public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    private Vector3 startLocalPos;
    private Color startColor;

    private void Awake()
    {
        if (label == null)
        {
            label = GetComponentInChildren<TMP_Text>(true);
        }

        // Captured once in Awake, so the animation offsets from this value rather than from the
        // current position.
        startLocalPos = transform.localPosition;
        if (label != null)
        {
            startColor = label.color;
        }
    }

    /// <summary>
    /// Sets the text and restarts the animation coroutine, which moves the bubble up and sets its
    /// alpha over riseDuration.
    /// </summary>
    public void Play(string message, float lifetime)
    {
        // A non-positive lifetime keeps the serialized riseDuration.
        if (lifetime > 0f)
        {
            riseDuration = lifetime;
        }

        if (label == null)
        {
            Destroy(gameObject);
            return;
        }

        label.text = message;
        // Stops any earlier run, so calling Play twice restarts the animation instead of running
        // two at once.
        StopAllCoroutines();
        StartCoroutine(PlayRoutine());
    }

    private IEnumerator PlayRoutine()
    {
        float t = 0f;
        while (t < riseDuration)
        {
            t += Time.deltaTime;
            // u is progress clamped to 0..1. For example, t=1.1 with a duration of 2.2 gives
            // u=0.5: half the rise, with alpha taken from the curve at 0.5. The small floor
            // prevents division by zero.
            float u = Mathf.Clamp01(t / Mathf.Max(0.0001f, riseDuration));
            transform.localPosition = startLocalPos + Vector3.up * (riseDistance * u);
            Color c = startColor;
            float fade = fadeCurve != null ? fadeCurve.Evaluate(u) : (1f - u);
            c.a = fade;
            label.color = c;
            yield return null;
        }

        Destroy(gameObject);
    }
}
