/*
 * Collects the tile counts from line and special clears and plays one clip chosen by how many full
 * lines those tiles make.
 */
using System.Collections;
using UnityEngine;

public class LineClearAudio : BaseAudio
{
    [SerializeField] private Board board;
    [SerializeField] private AudioClip[] clips;

    private int lineClearAmount;
    private bool isPlayingLineClearCoroutine;

    private AudioSource audioSource;

    private void Start()
    {
        board.OnLineCleared += AddLineTiles;
        board.OnSpecialCleared += AddSpecialTiles;
        audioSource = CreateAudioSource(null, AudioChannel.SndFx);
    }

    private void AddLineTiles(int lineSize)
    {
        lineClearAmount += lineSize;

        if(!isPlayingLineClearCoroutine)
        {
            StartCoroutine(ClearLineCoroutine());
        }
    }

    private void AddSpecialTiles(int amount)
    {
        lineClearAmount += amount;

        if (!isPlayingLineClearCoroutine)
        {
            StartCoroutine(ClearLineCoroutine());
        }
    }

    private IEnumerator ClearLineCoroutine()
    {
        // The flag is set before the wait, so events in the meantime only add to the count.
        isPlayingLineClearCoroutine = true;

        // Waiting one frame lets several clear events from the same frame merge into one sound.
        yield return null;

        // With a board size of 8, 16 tiles give index 2 and play clips[1]; under 8 tiles give 0,
        // which becomes 1; counts above the clip total use the last clip.
        int lineAmount = lineClearAmount/ board.Size;

        if (lineAmount > clips.Length)
            lineAmount = clips.Length;

        if (lineAmount == 0)
            lineAmount = 1;

        audioSource.clip = clips[lineAmount - 1];
        audioSource.Play();

        lineClearAmount = 0;
        isPlayingLineClearCoroutine = false;
    }
}
