// Stand-in for the Unity engine: audio clips and sources. Nothing is heard; a source records what it played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A sound, known by its name.
    /// </summary>
    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Plays clips. Played (the host's, not the engine's) lists every clip really heard: played while not muted.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool isPlaying { get; private set; }

        [NonSerialized]
        public List<AudioClip> Played = new List<AudioClip>();

        public void Play()
        {
            if (clip != null)
            {
                isPlaying = true;
                Heard(clip);
            }
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            Heard(clip);
        }

        private void Heard(AudioClip played)
        {
            if (!mute && played != null)
            {
                Played.Add(played);
            }
        }
    }
}
