using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BombTile))]
public class BombAudio : BaseAudio
{
    [SerializeField]
    private AudioClip clip;

    /// <summary>
    /// Shared by all bomb tiles, so bombs animating together play one sound at a time.
    /// </summary>
    private static bool isPlayingAudio;
    private AudioSource audioSource;

    private void Start()
    {
        var tile = GetComponent<BombTile>();
        tile.OnAnimationStart += PlayAudio;

        audioSource = CreateAudioSource(clip, AudioChannel.SndFx, false, false, false);
    }

    private void PlayAudio()
    {
        if (isPlayingAudio)
            return;

        isPlayingAudio = true;
        audioSource.Play();
        StartCoroutine(CheckAudioPlay());
    }

    /// <summary>
    /// The shared flag is cleared once this source stops (or in OnDisable), which lets the next
    /// bomb play.
    /// </summary>
    private IEnumerator CheckAudioPlay()
    {
        while (audioSource.isPlaying)
        {
            yield return null;
        }

        isPlayingAudio = false;
    }

    /// <summary>
    /// Disabling or destroying this bomb stops CheckAudioPlay, so a bomb whose sound still plays
    /// clears the shared flag here.
    /// </summary>
    private void OnDisable()
    {
        if (audioSource != null && audioSource.isPlaying)
            isPlayingAudio = false;
    }
}
