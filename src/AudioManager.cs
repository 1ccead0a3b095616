using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music and sound effect mute switches. The flags are kept in PlayerPrefs and applied to every
/// registered source of their channel, including sources registered later.
/// </summary>
public static class AudioManager
{
    private const string musicMutedKey = "MusicMuted";
    private const string sndfxMutedKey = "SndfxMuted";

    private static readonly Dictionary<AudioChannel, List<AudioSource>> sources = new Dictionary<AudioChannel, List<AudioSource>>()
    {
        {AudioChannel.Music, new List<AudioSource>()},
        {AudioChannel.SndFx, new List<AudioSource>()}
    };

    public static bool MusicMuted
    {
        get { return PlayerPrefs.GetInt(musicMutedKey, 0) == 1; }
    }

    public static bool SndfxMuted
    {
        get { return PlayerPrefs.GetInt(sndfxMutedKey, 0) == 1; }
    }

    /// <summary>
    /// Drops destroyed sources and applies the stored flags to the live ones.
    /// </summary>
    public static void Initialize()
    {
        ApplyMute(AudioChannel.Music);
        ApplyMute(AudioChannel.SndFx);
    }

    public static void ToggleMusicVolume()
    {
        PlayerPrefs.SetInt(musicMutedKey, MusicMuted ? 0 : 1);
        ApplyMute(AudioChannel.Music);
    }

    public static void ToggleSndfxVolume()
    {
        PlayerPrefs.SetInt(sndfxMutedKey, SndfxMuted ? 0 : 1);
        ApplyMute(AudioChannel.SndFx);
    }

    public static void RegisterSource(AudioSource source, AudioChannel channel)
    {
        sources[channel].Add(source);
        source.mute = IsMuted(channel);
    }

    private static bool IsMuted(AudioChannel channel)
    {
        return channel == AudioChannel.Music ? MusicMuted : SndfxMuted;
    }

    private static void ApplyMute(AudioChannel channel)
    {
        // Sources die with their objects (scene loads, destroyed buttons).
        sources[channel].RemoveAll(source => source == null);
        foreach (var source in sources[channel])
        {
            source.mute = IsMuted(channel);
        }
    }
}
