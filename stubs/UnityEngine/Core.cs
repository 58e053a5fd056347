// Stand-in for the Unity engine (UnityEngine): Time, Random, Debug, HideFlags, UnityException.
using System;

namespace UnityEngine
{
    /// <summary>Game time; advanced only by World.Step.</summary>
    public static class Time
    {
        internal static double now;

        public static float time => (float)now;
        /// <summary>
        /// Always equal to time in this stub, which has no timeScale; in Unity, unscaledTime
        /// ignores timeScale while time follows it.
        /// </summary>
        public static float unscaledTime => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>Seeded, so a run repeats itself.</summary>
    public static class Random
    {
        private static System.Random rng = new System.Random(12345);

        public static void InitState(int seed) => rng = new System.Random(seed);

        public static float value => (float)rng.NextDouble();

        /// <summary>
        /// NextDouble is below 1, so this gives values from minInclusive up to, but in practice not
        /// including, maxInclusive; Unity's float Range can also return maxInclusive.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return rng.Next(minInclusive, maxExclusive);
            if (maxExclusive < minInclusive) return rng.Next(maxExclusive + 1, minInclusive + 1);
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = rng.NextDouble() * Math.PI * 2.0, r = Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }
    }

    /// <summary>Writes to the console, in the BepInEx "[Level:Source] message" form.</summary>
    public static class Debug
    {
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Error", exception);

        private static void Write(string level, object message) =>
            Console.Out.WriteLine("[" + level + ":Unity Log] " + (message == null ? "Null" : message.ToString()));
    }

    [Flags]
    public enum HideFlags
    {
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
