/*
 * Makes a character blink by briefly activating closed-eye objects at random intervals, driven by
 * a coroutine that runs while the component is enabled. The closed eyes are hidden on Awake and on
 * disable, so disabling mid-blink never leaves them shut. A blink either shows all closed eyes
 * together or steps through them one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IdleBlink : MonoBehaviour
{
    [Header("Глаза (закрытые)")]
    [SerializeField] private List<GameObject> closedEyesObjects = new List<GameObject>();

    [Header("Моргание")]
    [SerializeField] private float minBlinkInterval = 2.5f;
    [SerializeField] private float maxBlinkInterval = 5.5f;
    [SerializeField] private float blinkDuration = 0.12f;

    [Header("Дополнительно")]
    [SerializeField] private bool randomizeStartDelay = true;
    [SerializeField] private bool blinkAllAtOnce = true;

    private Coroutine _blinkRoutine;

    private void Awake()
    {
        SetEyesActive(false);
    }

    private void OnEnable()
    {
        // The null check prevents a second loop. The field stays set until OnDisable clears it,
        // even after the loop ends early for an empty list.
        if (_blinkRoutine == null)
            _blinkRoutine = StartCoroutine(BlinkLoop());
    }

    private void OnDisable()
    {
        if (_blinkRoutine != null)
        {
            StopCoroutine(_blinkRoutine);
            _blinkRoutine = null;
        }

        SetEyesActive(false);
    }

    private IEnumerator BlinkLoop()
    {
        if (closedEyesObjects.Count == 0)
            yield break;

        if (randomizeStartDelay)
        {
            // Spreads the first blinks over up to one full max interval, so several instances
            // don't blink in sync.
            float initialDelay = Random.Range(0f, maxBlinkInterval);
            yield return new WaitForSeconds(initialDelay);
        }

        while (true)
        {
            float wait = Random.Range(minBlinkInterval, maxBlinkInterval);
            yield return new WaitForSeconds(wait);

            if (blinkAllAtOnce)
            {
                SetEyesActive(true);
                yield return new WaitForSeconds(blinkDuration);
                SetEyesActive(false);
            }
            else
            {
                foreach (GameObject eye in closedEyesObjects)
                {
                    if (eye == null)
                        continue;

                    eye.SetActive(true);
                    yield return new WaitForSeconds(blinkDuration);
                    eye.SetActive(false);
                    // In one-at-a-time mode, each eye's blink is followed by a short random gap of
                    // 0.05–0.15 s.
                    yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));
                }
            }
        }
    }

    private void SetEyesActive(bool state)
    {
        foreach (GameObject eye in closedEyesObjects)
        {
            if (eye != null)
                eye.SetActive(state);
        }
    }
}
