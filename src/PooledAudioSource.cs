/*
 * Wraps one AudioSource for AudioManager's pool, where an inactive GameObject means the item is
 * free. Play configures and starts the source, and for non-looping clips it schedules a coroutine
 * that stops the source and deactivates the object; StopPlayback does the same at once. Looping
 * sounds stay active until StopPlayback is called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class PooledAudioSource : MonoBehaviour
{
    private AudioSource _source;
    private Coroutine _releaseRoutine;

    public bool IsBusy => _source != null && _source.isPlaying;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _source.playOnAwake = false;
    }

    public void Play(
        AudioClip clip,
        AudioMixerGroup mixerGroup,
        Vector3 position,
        float volume,
        float pitch,
        bool loop,
        float spatialBlend,
        float minDistance,
        float maxDistance)
    {
        // A pending release is cancelled so a reused item is not switched off partway through its
        // new clip.
        if (_releaseRoutine != null)
        {
            StopCoroutine(_releaseRoutine);
            _releaseRoutine = null;
        }

        transform.position = position;

        _source.outputAudioMixerGroup = mixerGroup;
        _source.clip = clip;
        _source.volume = volume;
        _source.pitch = pitch;
        _source.loop = loop;
        _source.spatialBlend = spatialBlend;
        _source.minDistance = minDistance;
        _source.maxDistance = maxDistance;
        _source.rolloffMode = AudioRolloffMode.Logarithmic;

        _source.Play();

        // Playback time scales with pitch: a 2 s clip lasts 4 s at pitch 0.5 and 1 s at pitch 2.
        if (!loop && clip != null)
            _releaseRoutine = StartCoroutine(ReleaseAfterPlayback(clip.length / Mathf.Abs(pitch)));
    }

    public void StopPlayback()
    {
        if (_releaseRoutine != null)
        {
            StopCoroutine(_releaseRoutine);
            _releaseRoutine = null;
        }

        _source.Stop();
        _source.clip = null;
        gameObject.SetActive(false);
    }

    private IEnumerator ReleaseAfterPlayback(float delay)
    {
        // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the item stays busy.
        yield return new WaitForSeconds(delay);

        _source.Stop();
        _source.clip = null;
        gameObject.SetActive(false);
    }
}
