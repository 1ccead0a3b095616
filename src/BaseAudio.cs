using UnityEngine;

/// <summary>
/// Base of the sound components: creates their sources on the right channel.
/// </summary>
public class BaseAudio : MonoBehaviour
{
    /// <summary>
    /// The source gets its own object, a child of this one unless detached (a detached source can
    /// outlive this object). It is registered with AudioManager, so it follows the channel's mute.
    /// </summary>
    protected AudioSource CreateAudioSource(AudioClip clip, AudioChannel channel, bool playOnAwake = false, bool loop = false, bool detached = false)
    {
        var sourceObject = new GameObject(name + " " + channel + " Source");
        if (!detached)
        {
            sourceObject.transform.SetParent(transform, false);
        }

        var audioSource = sourceObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.playOnAwake = playOnAwake;
        audioSource.loop = loop;
        AudioManager.RegisterSource(audioSource, channel);

        // The source is added after its Awake would have played it, so it is started here.
        if (playOnAwake)
        {
            audioSource.Play();
        }

        return audioSource;
    }
}
