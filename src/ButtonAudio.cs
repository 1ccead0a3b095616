/*
 * Plays a sound effect on each click of the required Button, using an audio source created through
 * BaseAudio.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonAudio : BaseAudio
{
    [SerializeField] private AudioClip buttonAudio;

    private AudioSource audioSource;

    private void Start()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(PlayAudio);

        audioSource = CreateAudioSource(buttonAudio, AudioChannel.SndFx, false, false, true);
    }

    private void PlayAudio()
    {
        audioSource.Play();
    }

    private void OnDestroy()
    {
        if (audioSource != null)
        {
            // A delayed destroy lets a sound that is still playing finish before its object goes
            // away.
            if (audioSource.isPlaying)
                Destroy(audioSource.gameObject, audioSource.clip.length);
            else
                Destroy(audioSource.gameObject);
        }
    }
}
