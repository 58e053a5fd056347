// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource; a play is recorded, not heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = Math.Max(0, lengthSamples),
                channels = Math.Max(1, channels),
                frequency = frequency,
                data = new float[Math.Max(0, lengthSamples) * Math.Max(1, channels)]
            };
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

    /// <summary>
    /// Plays are recorded in AudioSource.Played as (clip name, volume, pitch) so tests can look; isPlaying holds for
    /// the clip's length (over |pitch|) of game time, or until Stop for a loop.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        /// <summary>Every play so far: Play, PlayOneShot (volume = source volume x scale), PlayClipAtPoint.</summary>
        public static readonly List<(string clip, float volume, float pitch)> Played = new List<(string clip, float volume, float pitch)>();

        private double playingUntil = double.NegativeInfinity;
        private bool looping;
        private bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        internal override void OnActivated()
        {
            if (playOnAwake && enabled && clip != null) Play();
        }

        internal override void OnDeactivated() => Stop();

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            Played.Add((clip.name, volume, pitch));
            looping = loop;
            paused = false;
            playingUntil = Time.now + clip.length / Math.Max(0.01f, Math.Abs(pitch));
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            Played.Add((clip.name, volume * volumeScale, pitch));
            double until = Time.now + clip.length / Math.Max(0.01f, Math.Abs(pitch));
            if (until > playingUntil) playingUntil = until;
        }

        public void Stop()
        {
            looping = false;
            paused = false;
            playingUntil = double.NegativeInfinity;
        }
    }
}
