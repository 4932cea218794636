/*
 * Checks AudioManager's volume handling against an AudioMixer and PlayerPrefs: defaults pushed on
 * start without saving, clamped saves per bus, reset to defaults, and stopping music in
 * mid-crossfade. StartAudio builds a fresh mixer, a pooled voice prefab and two music sources,
 * keeping the mixer and sources in fields for the asserts. Mixer values are compared in decibels
 * through Db.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    public class AudioVolumeTests : WorldTest
    {
        /// <summary>
        /// The PlayerPrefs keys of the five buses. Tests assert none exists after a first start or
        /// after a reset.
        /// </summary>
        private static readonly string[] Keys = { "Audio_Master", "Audio_Music", "Audio_SFX", "Audio_UI", "Audio_Ambient" };

        private AudioMixer mixer;
        private AudioSource musicA, musicB;

        private AudioManager StartAudio()
        {
            mixer = new AudioMixer();
            var voice = SceneFile.Prefab("Voice");
            var pooled = voice.AddComponent<PooledAudioSource>();
            musicA = new GameObject("Music A").AddComponent<AudioSource>();
            musicB = new GameObject("Music B").AddComponent<AudioSource>();
            return Spawn<AudioManager>("Audio", ("mixer", mixer), ("pooledSourcePrefab", pooled), ("musicSourceA", musicA), ("musicSourceB", musicB));
        }

        private float MixerDb(string param)
        {
            // GetFloat returns false for a parameter never set, so a bus the manager skipped fails
            // here with its name rather than reading as 0 dB.
            Assert.True(mixer.GetFloat(param, out float db), param + " was never set");
            return db;
        }

        /// <summary>
        /// Linear level to decibels, e.g. Db(0.5) = 20·log10(0.5) ≈ -6.0206, the Master row's
        /// figure. Db(0) would be negative infinity, so the zero rows give -80 directly.
        /// </summary>
        private static float Db(float linear) => 20f * MathF.Log10(linear);

        private void AssertDefaultsInMixer()
        {
            Assert.Equal(Db(0.8f), MixerDb("MasterVolume"), 3);
            Assert.Equal(Db(0.45f), MixerDb("MusicVolume"), 3);
            Assert.Equal(Db(0.8f), MixerDb("SFXVolume"), 3);
            Assert.Equal(Db(0.75f), MixerDb("UIVolume"), 3);
            Assert.Equal(Db(0.65f), MixerDb("AmbientVolume"), 3);
        }

        [Fact]
        public void FirstLaunch_PushesDefaultsToMixerWithoutSavingThem()
        {
            StartAudio();

            AssertDefaultsInMixer();
            Assert.All(Keys, key => Assert.False(PlayerPrefs.HasKey(key)));
        }

        /// <summary>
        /// Rows cover clamping: 1.5 is saved as 1 (0 dB), -0.3 as 0 (-80 dB), and 0 also pushes -80
        /// dB.
        /// </summary>
        [Theory]
        [InlineData("Master", "MasterVolume", "Audio_Master", 0.5f, 0.5f, -6.0206f)]
        [InlineData("Sfx", "SFXVolume", "Audio_SFX", 1.5f, 1f, 0f)]
        [InlineData("Ui", "UIVolume", "Audio_UI", 0f, 0f, -80f)]
        [InlineData("Ambient", "AmbientVolume", "Audio_Ambient", -0.3f, 0f, -80f)]
        public void SetVolume_ClampsSavesAndPushesDecibelsForItsBus(string bus, string param, string key, float value, float saved, float db)
        {
            var audio = StartAudio();

            // The method name is built from bus, e.g. "Set" + "Sfx" + "Volume", so bus must match
            // AudioManager's casing ("Sfx", "Ui"), or GetMethod returns null.
            typeof(AudioManager).GetMethod("Set" + bus + "Volume").Invoke(audio, new object[] { value });

            Assert.Equal(db, MixerDb(param), 3);
            // The -1 default makes a key that was never saved fail instead of matching.
            Assert.Equal(saved, PlayerPrefs.GetFloat(key, -1f), 5);
            Assert.Equal(saved, (float)typeof(AudioManager).GetMethod("GetCurrent" + bus + "Volume").Invoke(audio, null), 5);
        }

        [Fact]
        public void ResetToDefaults_DeletesSavedVolumesAndPushesDefaults()
        {
            var audio = StartAudio();
            audio.SetMasterVolume(0.2f);
            audio.SetMusicVolume(0.2f);
            audio.SetSfxVolume(0.2f);
            audio.SetUiVolume(0.2f);
            audio.SetAmbientVolume(0.2f);

            audio.ResetSavedVolumesToDefaults();

            AssertDefaultsInMixer();
            Assert.All(Keys, key => Assert.False(PlayerPrefs.HasKey(key)));
            Assert.Equal(0.45f, audio.GetCurrentMusicVolume());
        }

        [Fact]
        public void StopMusic_DuringACrossfade_SilencesTheIncomingTrackToo()
        {
            var audio = StartAudio();
            var music = ScriptableObject.CreateInstance<SoundCue>();
            // 44100·60 samples at 44100 Hz is a 60 s mono clip, still playing long after the fades
            // end.
            SceneFile.Set(music, "clips", new[] { AudioClip.Create("Day Music", 44100 * 60, 1, 44100, false) });

            // A 1 s fade-in is stopped halfway, at 0.5 s, with a 0.5 s fade-out; the 1 s run
            // covers that fade, so both sources must be stopped.
            audio.PlayMusic(music, 1f);
            PlayerLoop.Run(0.5f);
            audio.StopMusic(0.5f);
            PlayerLoop.Run(1f);

            Assert.False(musicA.isPlaying);
            Assert.False(musicB.isPlaying);
        }
    }
}
