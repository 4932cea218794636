/*
 * Shows an enemy name as a UI title that fades and scales in, holds, fades out and then
 * deactivates itself. Show activates the object and starts ShowRoutine on this component, keeping
 * the handle in routine so HideImmediate or a new run can stop it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class CombatIntroNameBanner : MonoBehaviour
{
    [Header("Timing")]
    [SerializeField] private float fadeInDuration = 0.22f;
    [SerializeField] private float holdDuration = 1.15f;
    [SerializeField] private float fadeOutDuration = 0.28f;

    [Header("Scale")]
    [SerializeField] private float fromScale = 1.18f;
    [SerializeField] private float toScale = 1f;

    [Header("Refs")]
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform visualRoot;
    [SerializeField] private TextMeshProUGUI nameText;

    private Coroutine routine;

    /// <summary>
    /// Awake may run inside Show's first activation, so it hides without deactivating.
    /// </summary>
    private void Awake()
    {
        HideImmediate(deactivate: false);
    }

    /// <summary>
    /// Stops any running show and leaves the banner transparent at toScale. It also deactivates the
    /// object unless deactivate is false.
    /// </summary>
    public void HideImmediate(bool deactivate = true)
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }

        if (visualRoot != null)
        {
            visualRoot.localScale = Vector3.one * toScale;
        }

        if (deactivate)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs ShowRoutine as the banner's own coroutine, so a later show or HideImmediate stops it.
    /// </summary>
    public Coroutine Show(string monsterName)
    {
        gameObject.SetActive(true);
        return routine = StartCoroutine(ShowRoutine(monsterName));
    }

    public IEnumerator ShowRoutine(string monsterName)
    {
        // When started through Show, this first step runs inside StartCoroutine before Show stores
        // the new handle. At that point routine still holds the previous run, or null, and only
        // that run is stopped.
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }

        gameObject.SetActive(true);

        if (nameText != null)
        {
            // Empty or whitespace names show UNKNOWN. Other names are upper-cased with the
            // invariant culture, so "slime" becomes SLIME.
            nameText.text = string.IsNullOrWhiteSpace(monsterName) ? "UNKNOWN" : monsterName.ToUpperInvariant();
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }

        if (visualRoot != null)
        {
            visualRoot.localScale = Vector3.one * fromScale;
        }

        float t = 0f;
        // SmoothStep clamps t, so the last step lands exactly on full alpha and toScale. At 60 fps
        // with 0.22 seconds, t rises about 0.076 a frame, which takes about 14 frames.
        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(0.0001f, fadeInDuration);
            float eased = Mathf.SmoothStep(0f, 1f, t);

            if (canvasGroup != null)
            {
                canvasGroup.alpha = Mathf.Lerp(0f, 1f, eased);
            }

            if (visualRoot != null)
            {
                visualRoot.localScale = Vector3.Lerp(Vector3.one * fromScale, Vector3.one * toScale, eased);
            }

            yield return null;
        }

        yield return new WaitForSeconds(holdDuration);

        t = 0f;
        // The fade-out changes alpha only; the scale stays at toScale.
        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(0.0001f, fadeOutDuration);
            float eased = Mathf.SmoothStep(0f, 1f, t);

            if (canvasGroup != null)
            {
                canvasGroup.alpha = Mathf.Lerp(1f, 0f, eased);
            }

            yield return null;
        }

        // Leaves the banner hidden and inactive once the fade-out completes.
        HideImmediate();
    }
}
