/*
 * A persistent singleton that plays every kind of sound through an Audio Mixer and keeps per-bus
 * volumes in PlayerPrefs. Positioned and one-shot effects go to a growing pool of
 * PooledAudioSource objects. UI sounds share one 2D source, ambience uses one looping source, and
 * music uses two sources that swap roles after each crossfade. Awake must run before any call: it
 * claims the singleton, sets the music roles, fills the pool and pushes saved or default volumes
 * into the mixer. At most one music coroutine runs at a time, tracked by _musicFadeRoutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake and null until then, so callers check it before use.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [Header("Mixer")]
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private AudioMixerGroup masterGroup;
    [SerializeField] private AudioMixerGroup musicGroup;
    [SerializeField] private AudioMixerGroup sfxGroup;
    [SerializeField] private AudioMixerGroup uiGroup;
    [SerializeField] private AudioMixerGroup ambientGroup;

    [Header("Music Sources")]
    [SerializeField] private AudioSource musicSourceA;
    [SerializeField] private AudioSource musicSourceB;

    [Header("2D Sources")]
    [SerializeField] private AudioSource uiSource;
    [SerializeField] private AudioSource ambientSource;

    [Header("Pool")]
    [SerializeField] private PooledAudioSource pooledSourcePrefab;
    [SerializeField] private int initialPoolSize = 10;

    [Header("Mixer Exposed Params")]
    [SerializeField] private string masterVolumeParam = "MasterVolume";
    [SerializeField] private string musicVolumeParam = "MusicVolume";
    [SerializeField] private string sfxVolumeParam = "SFXVolume";
    [SerializeField] private string uiVolumeParam = "UIVolume";
    [SerializeField] private string ambientVolumeParam = "AmbientVolume";

    [Header("Default Volumes (First Launch)")]
    [Range(0f, 1f)][SerializeField] private float defaultMasterVolume = 0.8f;
    [Range(0f, 1f)][SerializeField] private float defaultMusicVolume = 0.45f;
    [Range(0f, 1f)][SerializeField] private float defaultSfxVolume = 0.8f;
    [Range(0f, 1f)][SerializeField] private float defaultUiVolume = 0.75f;
    [Range(0f, 1f)][SerializeField] private float defaultAmbientVolume = 0.65f;

    private readonly List<PooledAudioSource> _pool = new();
    /// <summary>
    /// This is the source currently heard as music; CrossfadeMusicRoutine fades the other one in
    /// and then swaps the two references.
    /// </summary>
    private AudioSource _activeMusicSource;
    private AudioSource _inactiveMusicSource;
    private Coroutine _musicFadeRoutine;

    /// <summary>
    /// These keys store the clamped 0–1 slider value, not decibels.
    /// </summary>
    private const string MasterPrefKey = "Audio_Master";
    private const string MusicPrefKey = "Audio_Music";
    private const string SfxPrefKey = "Audio_SFX";
    private const string UiPrefKey = "Audio_UI";
    private const string AmbientPrefKey = "Audio_Ambient";

    private void Awake()
    {
        // A second copy, such as one placed in a later scene, destroys its whole GameObject and
        // does nothing else, leaving the first instance in charge.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Music starts with source A in the active role; both sources stay silent until PlayMusic.
        _activeMusicSource = musicSourceA;
        _inactiveMusicSource = musicSourceB;

        BuildPool();
        LoadVolumes();
    }

    private void BuildPool()
    {
        for (int i = 0; i < initialPoolSize; i++)
            CreatePoolItem();
    }

    private PooledAudioSource CreatePoolItem()
    {
        // Items are parented to the manager so they survive scene loads with it, and each starts
        // inactive, which marks it free.
        PooledAudioSource item = Instantiate(pooledSourcePrefab, transform);
        item.gameObject.SetActive(false);
        _pool.Add(item);
        return item;
    }

    private PooledAudioSource GetFreeSource()
    {
        // An item counts as free while its GameObject is inactive, and it deactivates itself when
        // a non-looping clip ends. When every item is busy the pool grows by one, with no upper
        // limit.
        for (int i = 0; i < _pool.Count; i++)
        {
            if (!_pool[i].gameObject.activeSelf)
                return _pool[i];
        }

        return CreatePoolItem();
    }

    public void PlayCue(SoundCue cue)
    {
        if (cue == null)
            return;

        AudioClip clip = cue.GetRandomClip();

        if (clip == null)
            return;

        PooledAudioSource source = GetFreeSource();

        // Activation has to come before Play, because a coroutine cannot start on an inactive
        // GameObject and a disabled AudioSource does not play.
        source.gameObject.SetActive(true);
        // The source sits at the world origin, so with any SpatialBlend above 0 the sound comes
        // from there. Pitch is picked once per play from the cue's range.
        source.Play(
            clip,
            GetMixerGroup(cue.Bus),
            Vector3.zero,
            cue.Volume,
            Random.Range(cue.PitchMin, cue.PitchMax),
            cue.Loop,
            cue.SpatialBlend,
            cue.MinDistance,
            cue.MaxDistance);
    }

    /// <summary>
    /// This works like PlayCue but places the pooled source at worldPosition, which suits 3D cues.
    /// </summary>
    public void PlayCueAtPoint(SoundCue cue, Vector3 worldPosition)
    {
        if (cue == null)
            return;

        AudioClip clip = cue.GetRandomClip();

        if (clip == null)
            return;

        PooledAudioSource source = GetFreeSource();

        source.gameObject.SetActive(true);
        source.Play(
            clip,
            GetMixerGroup(cue.Bus),
            worldPosition,
            cue.Volume,
            Random.Range(cue.PitchMin, cue.PitchMax),
            cue.Loop,
            cue.SpatialBlend,
            cue.MinDistance,
            cue.MaxDistance);
    }

    public void PlayUiCue(SoundCue cue)
    {
        if (cue == null)
            return;

        AudioClip clip = cue.GetRandomClip();

        if (clip == null || uiSource == null)
            return;

        // One shared source serves all UI cues, and PlayOneShot lets them overlap. Setting pitch
        // here also changes one-shots still ringing from earlier calls.
        uiSource.outputAudioMixerGroup = uiGroup;
        uiSource.pitch = Random.Range(cue.PitchMin, cue.PitchMax);
        uiSource.PlayOneShot(clip, cue.Volume);
    }

    public void PlayAmbientLoop(SoundCue cue)
    {
        if (cue == null || ambientSource == null)
            return;

        AudioClip clip = cue.GetRandomClip();

        if (clip == null)
            return;

        // This replaces whatever ambience is playing, with no fade. Pitch is reset to 1 and
        // looping is forced on, whatever the cue's own settings.
        ambientSource.outputAudioMixerGroup = ambientGroup;
        ambientSource.clip = clip;
        ambientSource.volume = cue.Volume;
        ambientSource.pitch = 1f;
        ambientSource.loop = true;
        ambientSource.spatialBlend = cue.SpatialBlend;
        ambientSource.Play();
    }

    public void StopAmbientLoop()
    {
        if (ambientSource != null)
            ambientSource.Stop();
    }

    public void PlayMusic(SoundCue cue, float fadeDuration = 1f)
    {
        if (cue == null)
            return;

        AudioClip clip = cue.GetRandomClip();

        if (clip == null)
            return;

        // A new request cancels any running fade or crossfade midway, leaving both volumes where
        // they stopped.
        if (_musicFadeRoutine != null)
            StopCoroutine(_musicFadeRoutine);

        _musicFadeRoutine = StartCoroutine(
            CrossfadeMusicRoutine(clip, cue.Volume, cue.Loop, fadeDuration));
    }

    public void StopMusic(float fadeDuration = 1f)
    {
        if (_musicFadeRoutine != null)
            StopCoroutine(_musicFadeRoutine);

        _musicFadeRoutine = StartCoroutine(FadeOutMusicRoutine(fadeDuration));
    }

    /// <summary>
    /// The new clip starts on the idle source at volume 0. Over duration seconds of unscaled time,
    /// so the fade still runs when Time.timeScale is 0, the old source lerps to 0 and the new one
    /// to targetVolume. For example, with duration 1 and 0.25 s frames, t runs 0.25, 0.5, 0.75, 1.
    /// Mathf.Lerp clamps t, so an overshooting last step still lands on the end values. With
    /// duration 0 or less the loop is skipped and the end state is applied at once.
    /// </summary>
    private IEnumerator CrossfadeMusicRoutine(
        AudioClip newClip,
        float targetVolume,
        bool loop,
        float duration)
    {
        _inactiveMusicSource.clip = newClip;
        _inactiveMusicSource.outputAudioMixerGroup = musicGroup;
        _inactiveMusicSource.volume = 0f;
        _inactiveMusicSource.pitch = 1f;
        _inactiveMusicSource.loop = loop;
        _inactiveMusicSource.spatialBlend = 0f;
        _inactiveMusicSource.Play();

        // A stopped old source fades from 0, so nothing jumps in volume.
        float startActiveVolume = _activeMusicSource.isPlaying
            ? _activeMusicSource.volume
            : 0f;

        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;

            float t = duration <= 0f
                ? 1f
                : time / duration;

            _activeMusicSource.volume = Mathf.Lerp(
                startActiveVolume,
                0f,
                t);

            _inactiveMusicSource.volume = Mathf.Lerp(
                0f,
                targetVolume,
                t);

            yield return null;
        }

        // Both volumes snap to their targets after the loop. The roles then swap, so the faded-in
        // source becomes the active one for the next call.
        _activeMusicSource.Stop();
        _activeMusicSource.volume = 0f;
        _inactiveMusicSource.volume = targetVolume;

        AudioSource fadedInSource = _inactiveMusicSource;

        _inactiveMusicSource = _activeMusicSource;
        _activeMusicSource = fadedInSource;

        // The field is cleared only when the routine finishes on its own; a cancelled routine
        // leaves it for the next StartCoroutine to overwrite.
        _musicFadeRoutine = null;
    }

    /// <summary>
    /// Fades the active source, and the incoming one of a crossfade cut short, to silence and stops
    /// them. The sources do not swap roles.
    /// </summary>
    private IEnumerator FadeOutMusicRoutine(float duration)
    {
        float startVolume = _activeMusicSource.volume;
        // An idle source is treated as silent and simply held at 0.
        float startInactiveVolume = _inactiveMusicSource.isPlaying ? _inactiveMusicSource.volume : 0f;
        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;

            float t = duration <= 0f
                ? 1f
                : time / duration;

            _activeMusicSource.volume = Mathf.Lerp(startVolume, 0f, t);
            _inactiveMusicSource.volume = Mathf.Lerp(startInactiveVolume, 0f, t);

            yield return null;
        }

        _activeMusicSource.Stop();
        _activeMusicSource.volume = 0f;
        _inactiveMusicSource.Stop();
        _inactiveMusicSource.volume = 0f;
        _musicFadeRoutine = null;
    }

    private AudioMixerGroup GetMixerGroup(AudioBusType bus)
    {
        // Any unlisted bus value routes to the SFX group.
        return bus switch
        {
            AudioBusType.Master => masterGroup,
            AudioBusType.Music => musicGroup,
            AudioBusType.SFX => sfxGroup,
            AudioBusType.UI => uiGroup,
            AudioBusType.Ambient => ambientGroup,
            _ => sfxGroup
        };
    }

    public void SetMasterVolume(float normalized)
    {
        SetVolume(masterVolumeParam, MasterPrefKey, normalized);
    }

    public void SetMusicVolume(float normalized)
    {
        SetVolume(musicVolumeParam, MusicPrefKey, normalized);
    }

    public void SetSfxVolume(float normalized)
    {
        SetVolume(sfxVolumeParam, SfxPrefKey, normalized);
    }

    public void SetUiVolume(float normalized)
    {
        SetVolume(uiVolumeParam, UiPrefKey, normalized);
    }

    public void SetAmbientVolume(float normalized)
    {
        SetVolume(ambientVolumeParam, AmbientPrefKey, normalized);
    }

    public float GetCurrentMasterVolume()
    {
        return GetSavedOrDefault(MasterPrefKey, defaultMasterVolume);
    }

    public float GetCurrentMusicVolume()
    {
        return GetSavedOrDefault(MusicPrefKey, defaultMusicVolume);
    }

    public float GetCurrentSfxVolume()
    {
        return GetSavedOrDefault(SfxPrefKey, defaultSfxVolume);
    }

    public float GetCurrentUiVolume()
    {
        return GetSavedOrDefault(UiPrefKey, defaultUiVolume);
    }

    public float GetCurrentAmbientVolume()
    {
        return GetSavedOrDefault(AmbientPrefKey, defaultAmbientVolume);
    }

    /// <summary>
    /// A stored 0 is returned as is, not replaced by the default.
    /// </summary>
    private float GetSavedOrDefault(string key, float defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
            return defaultValue;

        return PlayerPrefs.GetFloat(key);
    }

    /// <summary>
    /// Stored or default values are applied without saving, so a fresh install keeps no keys until
    /// the player moves a slider.
    /// </summary>
    private void LoadVolumes()
    {
        SetVolume(masterVolumeParam, MasterPrefKey, GetCurrentMasterVolume(), false);
        SetVolume(musicVolumeParam, MusicPrefKey, GetCurrentMusicVolume(), false);
        SetVolume(sfxVolumeParam, SfxPrefKey, GetCurrentSfxVolume(), false);
        SetVolume(uiVolumeParam, UiPrefKey, GetCurrentUiVolume(), false);
        SetVolume(ambientVolumeParam, AmbientPrefKey, GetCurrentAmbientVolume(), false);
    }

    private void SetVolume(
        string paramName,
        string prefKey,
        float normalized,
        bool save = true)
    {
        // The mixer takes decibels, computed as 20·log10 of the 0–1 value: 1 gives 0 dB, 0.5 about
        // −6 dB and 0.1 −20 dB. Values at or below 0.0001 map to −80 dB, which matches log10 at
        // exactly 0.0001 and avoids log10(0).
        normalized = Mathf.Clamp01(normalized);

        float db = normalized <= 0.0001f
            ? -80f
            : Mathf.Log10(normalized) * 20f;

        mixer.SetFloat(paramName, db);

        if (save)
        {
            // Only the public setters save. Save writes PlayerPrefs to disk immediately.
            PlayerPrefs.SetFloat(prefKey, normalized);
            PlayerPrefs.Save();
        }
    }

    [ContextMenu("Reset Audio Preferences To Defaults")]
    public void ResetSavedVolumesToDefaults()
    {
        // Deleting the keys before LoadVolumes makes every getter fall back to its default.
        PlayerPrefs.DeleteKey(MasterPrefKey);
        PlayerPrefs.DeleteKey(MusicPrefKey);
        PlayerPrefs.DeleteKey(SfxPrefKey);
        PlayerPrefs.DeleteKey(UiPrefKey);
        PlayerPrefs.DeleteKey(AmbientPrefKey);

        LoadVolumes();
    }
}
