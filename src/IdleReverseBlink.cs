using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The inverse of IdleBlink: objects are visible at rest and hidden briefly at random intervals.
/// </summary>
public class IdleReverseBlink : MonoBehaviour
{
    [Header("Визуалы (обычно видимы)")]
    [SerializeField] private List<GameObject> visibleObjects = new List<GameObject>();

    [Header("Обратное моргание")]
    [SerializeField] private float minBlinkInterval = 2.5f;
    [SerializeField] private float maxBlinkInterval = 5.5f;
    [SerializeField] private float blinkDuration = 0.12f;

    [Header("Дополнительно")]
    [SerializeField] private bool randomizeStartDelay = true;
    [SerializeField] private bool blinkAllAtOnce = true;

    private Coroutine _blinkRoutine;

    private void Awake()
    {
        SetObjectsActive(true);
    }

    private void OnEnable()
    {
        // Objects are shown again on enable in case something left them hidden.
        SetObjectsActive(true);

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

        // Visibility is restored on disable so that a blink cut short doesn't leave objects
        // hidden.
        SetObjectsActive(true);
    }

    private IEnumerator BlinkLoop()
    {
        // With an empty list the routine ends, but its handle stays set until the object is
        // disabled.
        if (visibleObjects.Count == 0)
            yield break;

        if (randomizeStartDelay)
        {
            float initialDelay = Random.Range(0f, maxBlinkInterval);
            yield return new WaitForSeconds(initialDelay);
        }

        while (true)
        {
            float wait = Random.Range(minBlinkInterval, maxBlinkInterval);
            yield return new WaitForSeconds(wait);

            if (blinkAllAtOnce)
            {
                SetObjectsActive(false);
                yield return new WaitForSeconds(blinkDuration);
                SetObjectsActive(true);
            }
            else
            {
                // Sequential mode: with 3 objects and a 0.12 s blink, one pass takes about 0.51 to
                // 0.81 s.
                foreach (GameObject obj in visibleObjects)
                {
                    if (obj == null)
                        continue;

                    obj.SetActive(false);
                    yield return new WaitForSeconds(blinkDuration);
                    obj.SetActive(true);
                    yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));
                }
            }
        }
    }

    private void SetObjectsActive(bool state)
    {
        foreach (GameObject obj in visibleObjects)
        {
            if (obj != null)
                obj.SetActive(state);
        }
    }
}
