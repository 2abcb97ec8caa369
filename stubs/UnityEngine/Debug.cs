// Stand-in for Unity's Debug, Random and SystemInfo (UnityEngine): log to System.Console.Out, seeded random, device info.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Info   ", message);
        public static void LogError(object message) => Write("Error  ", message);
        public static void LogException(Exception exception) => Write("Error  ", exception);
        private static void Write(string level, object message)
        {
            System.Console.Out.WriteLine("[" + level + ":   Unity Log] " + (message ?? "Null"));
            System.Console.Out.Flush();
        }
    }

    public static class Random
    {
        /// <summary>
        /// The seed is fixed, so every run draws the same sequence, unlike Unity, which seeds its
        /// generator differently each launch.
        /// </summary>
        private static System.Random _rng = new System.Random(12345);
        public static float value => (float)_rng.NextDouble();
        // Inclusive for floats, max-exclusive for ints, as in Unity.
        public static float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : _rng.Next(min, max);
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => EngineLoop.Headless ? GraphicsDeviceType.Null : GraphicsDeviceType.Vulkan;
    }
}
