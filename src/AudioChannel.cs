/// <summary>
/// Mixer group of a source; each channel is muted on its own from the settings.
/// </summary>
public enum AudioChannel
{
    Music,
    SndFx
}
