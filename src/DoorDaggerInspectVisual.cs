/*
 * Swaps the dagger's normal visual for an inspection visual and shows the one blood object that
 * matches the visitor's blood type, then returns to the resting state after showDuration seconds.
 * Play runs the display as a coroutine, and ResetVisualsImmediate is the resting state shared by
 * Awake and by the end of that coroutine. Every visual reference is optional and is skipped when
 * unassigned.
 */
using System.Collections;
using UnityEngine;

public class DoorDaggerInspectVisual : MonoBehaviour
{
    [Header("Knife visuals")]
    [Tooltip("Обычный визуал кинжала (если есть). Можно не назначать.")]
    public GameObject defaultKnifeVisual;
    [Tooltip("Визуал кинжала во время проверки крови.")]
    public GameObject inspectKnifeVisual;

    [Header("Blood visuals")]
    public GameObject redBloodVisual;
    public GameObject blackBloodVisual;
    public GameObject whiteBloodVisual;
    public GameObject greenBloodVisual;

    [Header("Timing")]
    public float showDuration = 2f;

    private Coroutine _playRoutine;

    private void Awake()
    {
        ResetVisualsImmediate();
    }

    public void Play(VisitorBloodType bloodType)
    {
        // Stopping the running routine also skips its final reset, but the new routine hides all
        // blood first, so an earlier colour never stays on screen.
        if (_playRoutine != null)
            StopCoroutine(_playRoutine);

        _playRoutine = StartCoroutine(PlayRoutine(bloodType));
    }

    public void ResetVisualsImmediate()
    {
        if (defaultKnifeVisual != null)
            defaultKnifeVisual.SetActive(true);

        if (inspectKnifeVisual != null)
            inspectKnifeVisual.SetActive(false);

        SetAllBloodInactive();
    }

    private IEnumerator PlayRoutine(VisitorBloodType bloodType)
    {
        if (defaultKnifeVisual != null)
            defaultKnifeVisual.SetActive(false);

        if (inspectKnifeVisual != null)
            inspectKnifeVisual.SetActive(true);

        SetAllBloodInactive();

        GameObject targetBloodVisual = GetBloodObject(bloodType);
        if (targetBloodVisual != null)
            targetBloodVisual.SetActive(true);

        // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the inspection visuals
        // stay up until time resumes.
        yield return new WaitForSeconds(showDuration);

        ResetVisualsImmediate();

        // A null handle tells the next Play call that there is no routine to stop.
        _playRoutine = null;
    }

    private void SetAllBloodInactive()
    {
        if (redBloodVisual != null)
            redBloodVisual.SetActive(false);

        if (blackBloodVisual != null)
            blackBloodVisual.SetActive(false);

        if (whiteBloodVisual != null)
            whiteBloodVisual.SetActive(false);

        if (greenBloodVisual != null)
            greenBloodVisual.SetActive(false);
    }

    private GameObject GetBloodObject(VisitorBloodType bloodType)
    {
        switch (bloodType)
        {
            case VisitorBloodType.Red:
                return redBloodVisual;

            case VisitorBloodType.Black:
                return blackBloodVisual;

            case VisitorBloodType.White:
                return whiteBloodVisual;

            case VisitorBloodType.Green:
                return greenBloodVisual;

            // Any blood type not listed above shows the red visual.
            default:
                return redBloodVisual;
        }
    }
}
