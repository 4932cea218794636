// Stand-in for the Unity engine: audio state holders (AudioClip, AudioSource, AudioMixer, AudioMixerGroup). They keep
// what is set and track playback by the clock (Time.realtimeSinceStartup); nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic }

    public sealed class AudioClip : Object
    {
        int m_Samples, m_Frequency;
        AudioClip() { }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        /// <summary>
        /// A silent clip of lengthSamples samples at frequency Hz.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f, m_Pitch = 1f;
        bool m_Loop, m_PlayOnAwake = true;
        float m_SpatialBlend, m_MinDistance = 1f, m_MaxDistance = 500f;
        AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        Audio.AudioMixerGroup m_OutputGroup;

        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_StartTime;

        public AudioClip clip
        {
            get => m_Clip;
            set { if (!ReferenceEquals(m_Clip, value)) { Stop(); m_Clip = value; } }
        }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = value; }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = value; }
        public AudioRolloffMode rolloffMode { get => m_RolloffMode; set => m_RolloffMode = value; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get => m_OutputGroup; set => m_OutputGroup = value; }

        /// <summary>
        /// From Play() until the clip has run (length / |pitch| seconds), or forever while looping.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) m_Playing = false; // Unity stops a source that is disabled
                if (!m_Playing || m_Clip == null) return false;
                if (m_Loop || Mathf.Abs(m_Pitch) < 1e-6f) return true;
                if (Time.realtimeSinceStartup - m_StartTime < m_Clip.length / Mathf.Abs(m_Pitch)) return true;
                m_Playing = false;
                return false;
            }
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Play()
        {
            if (!CanPlay()) return;
            m_Playing = true;
            m_StartTime = Time.realtimeSinceStartup;
        }
        public void Stop() { m_Playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !CanPlay()) return;
        }

        internal override void OnEnabled()
        {
            base.OnEnabled();
            if (m_PlayOnAwake && m_Clip != null) Play();
        }
        internal override void OnDisabled()
        {
            base.OnDisabled();
            Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        /// <summary>
        /// Unity loads mixers as assets; here one is made directly.
        /// </summary>
        public AudioMixer() { }

        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Floats.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>
        /// Unity loads groups with their mixer asset; here one is made directly.
        /// </summary>
        public AudioMixerGroup(AudioMixer audioMixer) { }
    }
}
