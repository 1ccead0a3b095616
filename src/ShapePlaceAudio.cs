/*
 * Plays a randomly chosen clip each time the board reports a placed shape.
 */
using UnityEngine;

public class ShapePlaceAudio : BaseAudio
{
    [SerializeField] private Board board;
    [SerializeField] private AudioClip[] clips;

    private AudioSource audioSource;

    private void Start()
    {
        board.OnShapePlaced += PlayAudio;
        audioSource = CreateAudioSource(null, AudioChannel.SndFx);
    }

    private void PlayAudio(Shape shape)
    {
        // The integer Random.Range excludes its upper bound, so any clip index can be picked.
        audioSource.clip = clips[Random.Range(0, clips.Length)];
        audioSource.Play();
    }
}
