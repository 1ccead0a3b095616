/*
 * Plays the assigned clip on the sound-effects channel each time the assigned board raises
 * OnBoardRotated.
 */
using UnityEngine;

public class BoardRotationAudio : BaseAudio
{
    [SerializeField]
    private Board board;
    [SerializeField]
    private AudioClip clip;
    
    private AudioSource audioSource;

    private void Start()
    {
        board.OnBoardRotated += PlayAudio;
        audioSource = CreateAudioSource(clip, AudioChannel.SndFx, false, false, false);
    }

    private void PlayAudio()
    {
        audioSource.Play();
    }
}
