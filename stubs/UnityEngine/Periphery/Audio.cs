// Stand-in for the engine's audio (nothing is heard): AudioClip with a length, AudioSource that
// "plays" for its clip's length in game time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }

        internal static AudioClip CreateBlank(string name, float length) => new AudioClip(name, length);
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;

        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private float endTime;

        public bool isPlaying => playing && (loop || Time.time < endTime);

        private void Awake()
        {
            if (playOnAwake)
                Play();
        }

        public void Play()
        {
            if (clip == null)
                return;
            playing = true;
            endTime = Time.time + clip.length;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
