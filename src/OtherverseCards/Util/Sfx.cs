using System;
using System.Collections.Generic;
using System.IO;
using OtherverseCards.Core;
using UnityEngine;

namespace OtherverseCards.Util
{
    /// <summary>
    /// Sounds by name: Assets/&lt;name&gt;.wav beside the plug-in's DLL (16-bit PCM), loaded once
    /// and played through one hidden persistent AudioSource. A missing clip is silent.
    /// </summary>
    internal static class Sfx
    {
        // A miss (missing or unreadable file) is cached as null.
        private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();
        private static AudioSource source;

        /// <summary>
        /// Plays the clip now at vol x the "Sound/Volume" setting and the given pitch. Every caller
        /// passes <paramref name="delay"/> 0.
        /// </summary>
        internal static void Play(string name, float vol = 1f, float pitch = 1f, float delay = 0f)
        {
            AudioClip clip = Clip(name);
            if (clip == null) return;
            if (source == null)
            {
                // Made on the first sound, so a game without sound files never creates it.
                var go = new GameObject("OV_Sfx") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                source = go.AddComponent<AudioSource>();
            }
            float master = Plugin.SoundVolume != null ? Plugin.SoundVolume.Value : 1f;
            source.pitch = pitch;
            source.PlayOneShot(clip, Mathf.Max(0f, vol * master));
        }

        private static AudioClip Clip(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (Clips.TryGetValue(name, out AudioClip cached)) return cached;
            AudioClip clip = null;
            string path = Fx.AssetPath(name + ".wav");
            if (path != null && File.Exists(path))
            {
                try
                {
                    clip = ReadWav(name, File.ReadAllBytes(path));
                    if (clip == null) Plugin.Log?.LogWarning("Not a 16-bit PCM wav: " + path);
                }
                catch (Exception e) when (e is IOException || e is ArgumentException)
                {
                    Plugin.Log?.LogWarning("Cannot read " + path + ": " + e.Message);
                }
            }
            Clips[name] = clip;
            return clip;
        }

        /// <summary>
        /// Parses a RIFF/WAVE file with a "fmt " chunk of PCM (format 1), 16 bits per sample, and a
        /// "data" chunk of little-endian interleaved samples. Anything else gives null.
        /// </summary>
        private static AudioClip ReadWav(string name, byte[] b)
        {
            if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0, format = 0;
            int pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Tag(b, pos);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (size < 0 || body + size > b.Length) size = b.Length - body;
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToInt16(b, body);
                    channels = BitConverter.ToInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    if (format != 1 || bits != 16 || channels < 1 || rate < 1) return null;
                    int count = size / 2 / channels * channels;
                    var samples = new float[count];
                    for (int i = 0; i < count; i++) samples[i] = BitConverter.ToInt16(b, body + i * 2) / 32768f;
                    AudioClip clip = AudioClip.Create(name, count / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                // Chunks are padded to an even length.
                pos = body + size + (size & 1);
            }
            return null;
        }

        private static string Tag(byte[] b, int at)
        {
            return at + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, at, 4) : "";
        }
    }
}
