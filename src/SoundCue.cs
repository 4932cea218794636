/*
 * A designer-made asset describing one sound: its candidate clips, loop flag, mixer bus, volume,
 * pitch range and 3D distance settings. AudioManager reads these through the properties.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SoundCue", menuName = "Audio/Sound Cue")]
public class SoundCue : ScriptableObject
{
    [Header("Clips")]
    [SerializeField] private AudioClip[] clips;
    [SerializeField] private bool loop;

    [Header("Routing")]
    [SerializeField] private AudioBusType bus = AudioBusType.SFX;

    [Header("Base Settings")]
    [Range(0f, 1f)]
    [SerializeField] private float volume = 1f;

    [Range(0.1f, 3f)]
    [SerializeField] private float pitchMin = 1f;

    [Range(0.1f, 3f)]
    [SerializeField] private float pitchMax = 1f;

    [Header("Spatial")]
    [Range(0f, 1f)]
    [SerializeField] private float spatialBlend = 0f;
    [SerializeField] private float minDistance = 1f;
    [SerializeField] private float maxDistance = 15f;

    public AudioBusType Bus => bus;
    public float Volume => volume;
    public float PitchMin => pitchMin;
    public float PitchMax => pitchMax;
    public bool Loop => loop;
    public float SpatialBlend => spatialBlend;
    public float MinDistance => minDistance;
    public float MaxDistance => maxDistance;

    public AudioClip GetRandomClip()
    {
        // A missing or empty list returns null, which every AudioManager play method treats as
        // nothing to play.
        if (clips == null || clips.Length == 0)
            return null;

        if (clips.Length == 1)
            return clips[0];

        // The integer overload excludes the maximum, so with 3 clips the index is 0, 1 or 2, and
        // the same clip can come up twice in a row.
        int index = Random.Range(0, clips.Length);
        return clips[index];
    }
}
