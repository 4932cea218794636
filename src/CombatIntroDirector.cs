/*
 * Plays a scripted camera intro before a fight and then hands the view to the battle camera.
 * PlayIntroRoutine fades to black, cuts through the configured shots using the shared ScreenFader
 * and CameraController, reveals the enemy, waits on the name banner and ends with a black cut to
 * the battle point. During a flagged shot, a progress callback starts the barrier as its own
 * coroutine. A local flag shared with that callback then decides whether the reveal delay and the
 * barrier's removal happen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatIntroDirector : MonoBehaviour
{
    [Header("Shots")]
    [SerializeField] private List<CombatIntroShot> shots = new List<CombatIntroShot>();

    [Header("Fade")]
    [SerializeField] private float openingFadeOutDuration = 0.90f;
    [SerializeField] private float openingFadeHold = 0.05f;

    [SerializeField] private float shotCutFadeOutDuration = 0.12f;
    [SerializeField] private float shotCutFadeInDuration = 0.12f;

    [SerializeField] private float finalFadeOutDuration = 0.55f;
    [SerializeField] private float finalFadeHold = 0.03f;
    [SerializeField] private float finalFadeInDuration = 0.45f;

    [Header("Barrier")]
    [SerializeField] private GameObject barrierRoot;
    [SerializeField] private Transform barrierVisualRoot;
    [SerializeField] private float barrierAppearDuration = 0.35f;
    [SerializeField] private float barrierDisappearDuration = 0.28f;
    [SerializeField] private float barrierScaleFrom = 0.75f;
    [SerializeField] private float barrierScaleTo = 1f;
    [SerializeField] private SoundCue barrierAppearCue;

    [Header("Reveal timing")]
    [SerializeField] private float enemyRevealDelayAfterBarrier = 0.16f;
    [SerializeField] private float delayBeforeNameBanner = 0.06f;
    [SerializeField] private float delayAfterNameBanner = 0.08f;

    [Header("Name banner")]
    [SerializeField] private CombatIntroNameBanner nameBanner;

    [Header("Fade")]
    [SerializeField] private bool skipOpeningFadeIfScreenAlreadyBlack = true;

    [Header("Debug")]
    [SerializeField] private bool verboseLogs = true;

    /// <summary>
    /// Baseline scale of the barrier visual, read in Awake. Appear and disappear multiply it, so a
    /// visual authored at (2,2,2) grows from (1.5,1.5,1.5) to (2,2,2) with the default factors.
    /// </summary>
    private Vector3 barrierInitialScale = Vector3.one;

    private void Awake()
    {
        if (barrierRoot != null)
        {
            barrierRoot.SetActive(false);
        }

        if (barrierVisualRoot != null)
        {
            barrierInitialScale = barrierVisualRoot.localScale;
        }

        if (nameBanner != null)
        {
            nameBanner.HideImmediate();
        }
    }

    public IEnumerator PlayIntroRoutine(
        EnemyUnit enemy,
        Transform battleCameraPoint,
        System.Action onBeforeFinalFadeOut = null,
        System.Action onReachedBattlePoint = null)
    {
        // A null enemy ends the routine before any fade, so the screen and camera stay as they
        // were and neither callback runs.
        if (enemy == null)
        {
            yield break;
        }

        if (verboseLogs)
        {
            Debug.Log("[CombatIntroDirector] Intro started");
        }

        bool shouldPlayOpeningFade = true;

        // If the screen is already black (alpha at least 0.999), the opening fade and its hold are
        // skipped; the first shot's fade-in still runs.
        if (skipOpeningFadeIfScreenAlreadyBlack &&
            ScreenFader.Instance != null &&
            ScreenFader.Instance.IsFullyBlack())
        {
            shouldPlayOpeningFade = false;
        }

        if (shouldPlayOpeningFade && ScreenFader.Instance != null)
        {
            yield return ScreenFader.Instance.FadeOutRoutine(openingFadeOutDuration);

            if (openingFadeHold > 0f)
            {
                yield return new WaitForSeconds(openingFadeHold);
            }
        }

        bool barrierTriggered = false;
        bool shotPlayed = false;

        // Every shot starts with a cut. Index 0 snaps and fades in from the opening black, and
        // later indices fade out, snap and fade in. The test is on the index, so if index 0 is
        // skipped, the first valid shot takes the cut path, and its fade-out starts from the
        // current alpha.
        for (int i = 0; i < shots.Count; i++)
        {
            CombatIntroShot shot = shots[i];
            // Shots missing either endpoint are skipped and don't count toward shotPlayed;
            // lookAtPoint is passed on even when null.
            if (shot == null || shot.fromPoint == null || shot.toPoint == null)
            {
                continue;
            }

            if (i == 0)
            {
                CameraController.Instance?.SnapToPoint(shot.fromPoint);

                if (ScreenFader.Instance != null)
                {
                    yield return ScreenFader.Instance.FadeInRoutine(shotCutFadeInDuration);
                }
            }
            else
            {
                if (ScreenFader.Instance != null)
                {
                    yield return ScreenFader.Instance.FadeOutRoutine(shotCutFadeOutDuration);
                }

                CameraController.Instance?.SnapToPoint(shot.fromPoint);

                if (ScreenFader.Instance != null)
                {
                    yield return ScreenFader.Instance.FadeInRoutine(shotCutFadeInDuration);
                }
            }

            shotPlayed = true;

            if (verboseLogs)
            {
                Debug.Log($"[CombatIntroDirector] Playing shot {i}: {shot.shotName}");
            }

            System.Action<float> progressCallback = null;

            // Only the first flagged shot reached before the barrier triggers gets a callback. The
            // lambda captures this iteration's shot and the routine's barrierTriggered local, so
            // the checks after the loop see its assignment.
            if (shot.triggerBarrierDuringThisShot && !barrierTriggered)
            {
                progressCallback = (float progress) =>
                {
                    // The flag starts the barrier once, on the first reported progress at or above
                    // the threshold (0.7 by default), even if later reports also pass it.
                    if (!barrierTriggered && progress >= shot.barrierTriggerNormalizedTime)
                    {
                        barrierTriggered = true;
                        StartCoroutine(PlayBarrierAppearRoutine());
                    }
                };
            }

            // Without a CameraController the shot still counts as played, but nothing waits here
            // and the callback is never invoked.
            if (CameraController.Instance != null)
            {
                yield return CameraController.Instance.PlayIntroShotRoutine(
                    shot.fromPoint,
                    shot.toPoint,
                    shot.lookAtPoint,
                    shot.travelDuration,
                    shot.holdDuration,
                    progressCallback);
            }
        }

        // With no valid shot nothing has faded in from the opening black, so the reveal is shown
        // here.
        if (!shotPlayed && ScreenFader.Instance != null)
        {
            yield return ScreenFader.Instance.FadeInRoutine(shotCutFadeInDuration);
        }

        // The reveal waits only when the barrier was started, giving its appear animation a head
        // start.
        if (barrierTriggered && enemyRevealDelayAfterBarrier > 0f)
        {
            yield return new WaitForSeconds(enemyRevealDelayAfterBarrier);
        }

        enemy.gameObject.SetActive(true);

        if (delayBeforeNameBanner > 0f)
        {
            yield return new WaitForSeconds(delayBeforeNameBanner);
        }

        if (nameBanner != null)
        {
            // Yielding the Coroutine returned by Show holds the intro until the banner's fade-in,
            // hold and fade-out are over.
            yield return nameBanner.Show(enemy.enemyName);
        }

        if (barrierTriggered)
        {
            // Awaited, so the barrier has shrunk and been hidden before the final fade starts.
            yield return PlayBarrierDisappearRoutine();
        }

        if (delayAfterNameBanner > 0f)
        {
            yield return new WaitForSeconds(delayAfterNameBanner);
        }

        onBeforeFinalFadeOut?.Invoke();

        // Without a ScreenFader, every fade and hold is skipped, so all cuts and the move to the
        // battle point are instant.
        if (ScreenFader.Instance != null)
        {
            yield return ScreenFader.Instance.FadeOutRoutine(finalFadeOutDuration);

            if (finalFadeHold > 0f)
            {
                yield return new WaitForSeconds(finalFadeHold);
            }
        }

        // The camera jumps while the screen is black, and onReachedBattlePoint fires before the
        // fade-in reveals the new view.
        if (battleCameraPoint != null)
        {
            CameraController.Instance?.SnapToPoint(battleCameraPoint);
        }

        onReachedBattlePoint?.Invoke();

        if (ScreenFader.Instance != null)
        {
            yield return ScreenFader.Instance.FadeInRoutine(finalFadeInDuration);
        }

        if (verboseLogs)
        {
            Debug.Log("[CombatIntroDirector] Intro finished");
        }
    }

    /// <summary>
    /// Shows the barrier, plays its cue and grows the visual with a SmoothStep ease. A zero
    /// duration is floored at 0.0001 seconds, so t passes 1 on the first frame and growth ends
    /// after one step.
    /// </summary>
    private IEnumerator PlayBarrierAppearRoutine()
    {
        if (barrierRoot == null)
        {
            yield break;
        }

        barrierRoot.SetActive(true);

        if (AudioManager.Instance != null && barrierAppearCue != null)
        {
            AudioManager.Instance.PlayCue(barrierAppearCue);
        }

        if (barrierVisualRoot == null)
        {
            yield break;
        }

        barrierVisualRoot.localScale = barrierInitialScale * barrierScaleFrom;

        float t = 0f;
        float dur = Mathf.Max(0.0001f, barrierAppearDuration);

        while (t < 1f)
        {
            t += Time.deltaTime / dur;
            float eased = Mathf.SmoothStep(0f, 1f, t);

            barrierVisualRoot.localScale = Vector3.Lerp(
                barrierInitialScale * barrierScaleFrom,
                barrierInitialScale * barrierScaleTo,
                eased);

            yield return null;
        }

        barrierVisualRoot.localScale = barrierInitialScale * barrierScaleTo;
    }

    /// <summary>
    /// Shrinks from the current scale, which may be mid-appear, to 0.75 of the appear start. With
    /// the defaults that is 0.75 × 0.75 = 0.5625 of the baseline. Afterwards it hides the root and
    /// restores the baseline.
    /// </summary>
    private IEnumerator PlayBarrierDisappearRoutine()
    {
        if (barrierRoot == null)
        {
            yield break;
        }

        if (barrierVisualRoot == null)
        {
            barrierRoot.SetActive(false);
            yield break;
        }

        Vector3 startScale = barrierVisualRoot.localScale;
        Vector3 targetScale = barrierInitialScale * barrierScaleFrom * 0.75f;

        float t = 0f;
        float dur = Mathf.Max(0.0001f, barrierDisappearDuration);

        while (t < 1f)
        {
            t += Time.deltaTime / dur;
            float eased = Mathf.SmoothStep(0f, 1f, t);

            barrierVisualRoot.localScale = Vector3.Lerp(startScale, targetScale, eased);
            yield return null;
        }

        barrierRoot.SetActive(false);
        barrierVisualRoot.localScale = barrierInitialScale;
    }
}
