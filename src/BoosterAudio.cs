/*
 * Plays optional sound effects for the draggable booster on the same object: one when it starts
 * its animation and one when it activates.
 */
using UnityEngine;

[RequireComponent(typeof(DraggableBooster))]
public class BoosterAudio : BaseAudio
{
    [SerializeField]
    private AudioClip startAnimationClip;

    [SerializeField]
    private AudioClip activateClip;
    
    private DraggableBooster booster;

    private AudioSource activateSource;
    private AudioSource startAnimSource;
    
    private void Start()
    {
        booster = GetComponent<DraggableBooster>();
        // A handler is attached only for a clip that is set, so an empty slot stays silent rather
        // than playing a missing source.
        if (activateClip != null)
        {
            activateSource = CreateAudioSource(activateClip, AudioChannel.SndFx, false, false, false);
            
            booster.OnBoosterActivated +=
                (obj) => activateSource.Play();
        }

        if (startAnimationClip != null)
        {
            startAnimSource = CreateAudioSource(startAnimationClip, AudioChannel.SndFx, false, false, false);
            booster.OnStartAnimation +=
                () => startAnimSource.Play();
        }
    }
}
