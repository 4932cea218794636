/// <summary>
/// Mixer bus a SoundCue plays on. AudioManager maps each value to its mixer group.
/// </summary>
public enum AudioBusType
{
    Master,
    Music,
    SFX,
    UI,
    Ambient
}
