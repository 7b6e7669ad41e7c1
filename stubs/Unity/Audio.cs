// Stand-in for the Unity engine: AudioSource and AudioClip; they keep their settings and samples, nothing sounds.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data;
        private int samples;
        private int channels;

        private AudioClip()
        {
        }

        // lengthSamples is per channel, as Unity counts them.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        // Writes interleaved samples from offsetSamples (per channel) on; what does not fit is dropped.
        public bool SetData(float[] samples, int offsetSamples)
        {
            if (samples == null || offsetSamples < 0 || offsetSamples >= this.samples)
            {
                return false;
            }
            int start = offsetSamples * channels;
            int n = Math.Min(samples.Length, data.Length - start);
            Array.Copy(samples, 0, data, start, n);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public bool ignoreListenerPause { get; set; }

        public int priority { get; set; } = 128;

        // Nothing sounds.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                throw new ArgumentNullException(nameof(clip));
            }
        }
    }
}
