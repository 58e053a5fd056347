// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource; nothing is heard.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];
        private int channels = 1;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            channels = Math.Max(1, channels);
            return new AudioClip { name = name, channels = channels, data = new float[Math.Max(0, lengthSamples) * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, this.data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }
    }

    /// <summary>A source that plays nothing: no sound is heard here.</summary>
    public sealed class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
