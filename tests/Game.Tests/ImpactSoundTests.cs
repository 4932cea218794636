using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    public class ImpactSoundTests : WorldTest
    {
        private readonly Rigidbody body;

        public ImpactSoundTests()
        {
            var pooled = SceneFile.Prefab("Voice").AddComponent<PooledAudioSource>();
            Spawn<AudioManager>("Audio", ("mixer", new AudioMixer()), ("pooledSourcePrefab", pooled));

            var cue = ScriptableObject.CreateInstance<SoundCue>();
            SceneFile.Set(cue, "clips", new[] { AudioClip.Create("Thud", 2205, 1, 44100, false) });

            var go = new GameObject("Jar");
            go.SetActive(false);
            go.AddComponent<BoxCollider>();
            body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            var impact = go.AddComponent<ImpactSoundOnCollision>();
            SceneFile.Set(impact, "impactCue", cue);
            SceneFile.Set(impact, "cooldown", 0.8f);
            go.SetActive(true);
            PlayerLoop.Run(1f);
        }

        /// <summary>
        /// Lets the jar fall from the given height (its bottom) to the floor; true if the thud
        /// played.
        /// </summary>
        private bool Drop(float height)
        {
            body.transform.position = new Vector3(0f, height + 0.5f, 0f);
            body.linearVelocity = Vector3.zero;
            body.isKinematic = false;
            bool thud = false;
            for (int frame = 0; frame < 90; frame++)
            {
                PlayerLoop.Step();
                thud |= Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.isPlaying && s.clip.name == "Thud");
                if (body.linearVelocity.y == 0f && body.transform.position.y < 0.51f)
                    break;
            }
            // Until the short thud is over.
            PlayerLoop.Run(0.1f);
            return thud;
        }

        [Fact]
        public void ASoftLanding_IsSilent()
        {
            // From 0.15 m the jar lands at about 1.7 m/s, under the 2 m/s threshold.
            Assert.False(Drop(0.15f));
            Assert.True(Drop(1f));
        }

        [Fact]
        public void HardLandings_ThudAtMostOncePerCooldown()
        {
            // Each 1 m fall takes about 0.45 s and the thud 0.05 s, so landings come about 0.55 s apart; the cooldown is 0.8 s.
            Assert.True(Drop(1f));
            Assert.False(Drop(1f));
            Assert.True(Drop(1f));
        }
    }
}
