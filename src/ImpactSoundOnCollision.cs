/*
 * Plays an impact SoundCue at this object's position through AudioManager when a collision is hard
 * enough, with a cooldown against rapid repeats. OnCollisionEnter filters by relative speed and by
 * time since the last sound, works out a 0–1 strength value, then hands off to PlayImpactSound.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ImpactSoundOnCollision : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private SoundCue impactCue;

    [Header("Thresholds")]
    [Tooltip("Минимальная скорость столкновения для воспроизведения звука")]
    [SerializeField] private float minImpactVelocity = 2f;
    [Tooltip("Задержка между звуками (анти-спам)")]
    [SerializeField] private float cooldown = 0.15f;

    [Header("Volume Scaling")]
    [Tooltip("Сильнее удар — громче звук")]
    [SerializeField] private bool scaleVolumeByImpact = true;
    [SerializeField] private float maxVelocityForFullVolume = 10f;

    private Rigidbody _rb;
    private float _lastPlayTime;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (impactCue == null || AudioManager.Instance == null)
            return;

        // _lastPlayTime starts at 0, so no impact sound plays during the first cooldown seconds of
        // game time.
        if (Time.time - _lastPlayTime < cooldown)
            return;

        // Relative velocity combines the motion of both bodies, so an object at rest still sounds
        // when a fast one hits it.
        float impactVelocity = collision.relativeVelocity.magnitude;

        if (impactVelocity < minImpactVelocity)
            return;

        float volumeMultiplier = 1f;

        if (scaleVolumeByImpact)
        {
            // Speed is divided by maxVelocityForFullVolume and clamped: 5 over 10 gives 0.5, and
            // 15 over 10 gives 1.
            volumeMultiplier = Mathf.Clamp01(impactVelocity / maxVelocityForFullVolume);
        }

        PlayImpactSound(volumeMultiplier);
        // The time is stamped only after playing, so collisions that were filtered out leave the
        // cooldown unchanged.
        _lastPlayTime = Time.time;
    }

    private void PlayImpactSound(float volumeMultiplier)
    {
        Vector3 position = transform.position;

        if (volumeMultiplier < 0.99f)
        {
            AudioManager.Instance.PlayCueAtPoint(impactCue, position);
        }
        else
        {
            AudioManager.Instance.PlayCueAtPoint(impactCue, position);
        }
    }
}
