/*
 * Plays one clip when the game manager raises its game-over event.
 */
using UnityEngine;

public class GameOverAudio : BaseAudio
{
    [SerializeField] GameManager gameManager;
    [SerializeField] AudioClip clip;

    private AudioSource audioSource;

    private void Start()
    {
        gameManager.OnGameOver += PlayAudio;

        audioSource = CreateAudioSource(clip, AudioChannel.SndFx);
    }

    private void PlayAudio()
    {
        audioSource.Play();
    }
}
