// Stand-in for Unity's audio (AudioClip, AudioSource): sources record what they are told to play; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Settable in the stand-in so a host can give a clip its length.
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        // Stand-in only: every clip given to PlayOneShot, in order.
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { time = 0f; isPlaying = true; }
        public void Stop() { time = 0f; isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }
    }
}
