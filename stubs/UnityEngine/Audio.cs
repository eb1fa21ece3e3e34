// Stand-in for Unity's audio: clips hold their samples, and a source keeps what it played so the
// host can tell what sounded. Nothing reaches a speaker.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }

        internal int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>
        /// The stream argument is ignored here; Unity uses it to make a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private readonly List<AudioClip> _played = new List<AudioClip>();

        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float volume { get; set; } = 1f;

        /// <summary>Host: every clip this source played, oldest first.</summary>
        public IReadOnlyList<AudioClip> playedClips => _played;

        /// <summary>
        /// volumeScale is ignored and only the clip is recorded, while Unity scales the clip's
        /// loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            _played.Add(clip);
        }
    }
}
