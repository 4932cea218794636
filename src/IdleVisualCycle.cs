/*
 * Plays a flip-book: only the object at the current index is active, and a coroutine advances that
 * index every frameDuration seconds, wrapping back to the start. Playback starts on enable or
 * through Play, and stops through Stop. SetFrame jumps to a clamped index without affecting
 * whether the cycle is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IdleVisualCycle : MonoBehaviour
{
    [Header("Кадры / визуалы")]
    [SerializeField] private List<GameObject> visuals = new List<GameObject>();

    [Header("Тайминг")]
    [SerializeField] private float frameDuration = 0.12f;
    [SerializeField] private bool playOnEnable = true;
    [SerializeField] private bool randomizeStartIndex = false;

    private Coroutine _cycleRoutine;
    private int _currentIndex = 0;

    private void Awake()
    {
        // A random start index lets several copies show different frames.
        if (randomizeStartIndex && visuals.Count > 0)
            _currentIndex = Random.Range(0, visuals.Count);
        else
            _currentIndex = 0;

        ApplyCurrentVisual();
    }

    private void OnEnable()
    {
        ApplyCurrentVisual();

        if (playOnEnable && _cycleRoutine == null)
            _cycleRoutine = StartCoroutine(CycleLoop());
    }

    private void OnDisable()
    {
        if (_cycleRoutine != null)
        {
            StopCoroutine(_cycleRoutine);
            _cycleRoutine = null;
        }
    }

    private IEnumerator CycleLoop()
    {
        // With zero or one visual there is nothing to cycle. The handle stays set until Stop or
        // OnDisable clears it, so Play won't restart the loop before then.
        if (visuals.Count <= 1)
            yield break;

        while (true)
        {
            yield return new WaitForSeconds(frameDuration);

            _currentIndex++;
            if (_currentIndex >= visuals.Count)
                _currentIndex = 0;

            ApplyCurrentVisual();
        }
    }

    private void ApplyCurrentVisual()
    {
        for (int i = 0; i < visuals.Count; i++)
        {
            if (visuals[i] != null)
                visuals[i].SetActive(i == _currentIndex);
        }
    }

    public void SetFrame(int index)
    {
        if (visuals.Count == 0)
            return;

        // Out-of-range indices are clamped: with 5 visuals, 9 shows index 4 and -1 shows index 0.
        _currentIndex = Mathf.Clamp(index, 0, visuals.Count - 1);
        ApplyCurrentVisual();
    }

    public void Play()
    {
        // Unity does not allow starting a coroutine on an inactive object, which is why
        // activeInHierarchy is checked.
        if (_cycleRoutine == null && gameObject.activeInHierarchy)
            _cycleRoutine = StartCoroutine(CycleLoop());
    }

    public void Stop()
    {
        if (_cycleRoutine != null)
        {
            StopCoroutine(_cycleRoutine);
            _cycleRoutine = null;
        }
    }
}
