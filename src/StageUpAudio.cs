/*
 * Plays one clip each time the stage manager raises its stage-up event.
 */
using UnityEngine;

public class StageUpAudio : BaseAudio
{
    [SerializeField] StageManager stageManager;
    [SerializeField] AudioClip clip;

    private AudioSource audioSource;

    private void Start()
    {
        stageManager.OnStageUp += PlayAudio;

        audioSource = CreateAudioSource(clip, AudioChannel.SndFx);
    }

    private void PlayAudio()
    {
        audioSource.Play();
    }
}
