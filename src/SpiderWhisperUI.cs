/*
 * Shows a whispered message on a UI panel. It activates the root, sets the text, fades the canvas
 * group in, holds it, fades it out, and then hides the root. Only one whisper runs at a time,
 * because a new ShowWhisper call stops the running coroutine and starts over.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class SpiderWhisperUI : MonoBehaviour
{
    [Header("UI")]
    public GameObject root;
    public CanvasGroup canvasGroup;
    public TMP_Text textLabel;

    [Header("Fade")]
    public float fadeInTime = 0.15f;
    public float fadeOutTime = 0.25f;

    private Coroutine routine;

    private void Awake()
    {
        if (root != null)
            root.SetActive(false);

        if (canvasGroup != null)
            canvasGroup.alpha = 0f;
    }

    public void ShowWhisper(string message, float holdTime = 2.5f)
    {
        // A stopped routine never reaches its own cleanup, so the field is simply overwritten and
        // the new fade begins from whatever alpha was left.
        if (routine != null)
            StopCoroutine(routine);

        routine = StartCoroutine(ShowRoutine(message, holdTime));
    }

    private IEnumerator ShowRoutine(string message, float holdTime)
    {
        if (root != null)
            root.SetActive(true);

        if (textLabel != null)
            textLabel.text = message;

        yield return FadeTo(1f, fadeInTime);
        yield return new WaitForSeconds(holdTime);
        yield return FadeTo(0f, fadeOutTime);

        if (root != null)
            root.SetActive(false);

        routine = null;
    }

    private IEnumerator FadeTo(float target, float duration)
    {
        if (canvasGroup == null)
            yield break;

        // Starting from the current alpha lets a fade continue smoothly after an interrupted
        // whisper instead of jumping.
        float start = canvasGroup.alpha;
        float t = 0f;

        while (t < 1f)
        {
            // The Max guard avoids dividing by zero, so a duration of 0 finishes the fade in one
            // frame.
            t += Time.deltaTime / Mathf.Max(0.0001f, duration);
            canvasGroup.alpha = Mathf.Lerp(start, target, Mathf.SmoothStep(0f, 1f, t));
            yield return null;
        }

        canvasGroup.alpha = target;
    }
}
