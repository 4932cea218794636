/*
 * Keeps one screen-wide overlay, a CanvasGroup where alpha 1 is black and 0 is clear, reachable
 * through Instance; later copies destroy their own GameObject. The fade routines lerp linearly
 * from the current alpha to the target over the given time, then set the target exactly.
 */
using UnityEngine;

public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    public CanvasGroup canvasGroup;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
    }

    public bool IsFullyBlack()
    {
        return canvasGroup != null && canvasGroup.alpha >= 0.999f;
    }

    public System.Collections.IEnumerator FadeOutRoutine(float duration)
    {
        if (canvasGroup == null)
        {
            yield break;
        }

        float start = canvasGroup.alpha;
        float elapsed = 0f;
        // Durations are floored at 0.0001 seconds, so a zero duration completes after one frame. A
        // partly faded start still uses the whole duration: from alpha 0.5, a 0.9 second fade-out
        // takes 0.9 seconds.
        float safeDuration = Mathf.Max(0.0001f, duration);

        while (elapsed < safeDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / safeDuration);
            canvasGroup.alpha = Mathf.Lerp(start, 1f, t);
            yield return null;
        }

        canvasGroup.alpha = 1f;
    }

    public System.Collections.IEnumerator FadeInRoutine(float duration)
    {
        if (canvasGroup == null)
        {
            yield break;
        }

        float start = canvasGroup.alpha;
        float elapsed = 0f;
        float safeDuration = Mathf.Max(0.0001f, duration);

        while (elapsed < safeDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / safeDuration);
            canvasGroup.alpha = Mathf.Lerp(start, 0f, t);
            yield return null;
        }

        canvasGroup.alpha = 0f;
    }

    public void SetBlackImmediate()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }
    }

    public void SetClearImmediate()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
    }
}
