// Stand-in for small Unity engine classes the game's scripts use: Random, Debug, the inspector attributes,
// Cursor, FullScreenMode, QualitySettings, SystemInfo, ScreenCapture and StackTraceUtility.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random mRandom = new System.Random();

        /// <summary>
        /// Seeds System.Random, so a given seed yields a different sequence from Unity's own
        /// generator.
        /// </summary>
        public static void InitState(int seed) { mRandom = new System.Random(seed); }

        // 0..1, both ends included.
        public static float value => mRandom.Next(0, 0x1000001) / (float)0x1000000;

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // The upper end is excluded; equal ends give min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) { return minInclusive; }
            if (minInclusive < maxExclusive) { return mRandom.Next(minInclusive, maxExclusive); }
            return mRandom.Next(maxExclusive + 1, minInclusive + 1);
        }
    }

    public static class Debug
    {
        private static string Text(object pMessage) => pMessage == null ? "Null" : pMessage.ToString();

        public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Text(message)); }
        public static void LogError(object message) { Console.Out.WriteLine("Error: " + Text(message)); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    // Marks a non-public field that JsonUtility and Instantiate copy.
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 2
    }

    public static class Cursor
    {
        // What the last SetCursor asked for (there is no screen to show it on).
        internal static Texture2D mTexture;
        internal static Vector2 mHotspot;
        internal static CursorMode mMode;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            mTexture = texture;
            mHotspot = hotspot;
            mMode = cursorMode;
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        Windowed = 3
    }

    public static class QualitySettings
    {
        private static int mLevel;

        public static void SetQualityLevel(int index) { mLevel = index; }
        public static int GetQualityLevel() => mLevel;
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        /// <summary>
        /// Machine and user names joined here, unlike Unity's identifier derived from the device.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
        /// <summary>
        /// A fixed string here, unlike Unity, which names the graphics card's vendor.
        /// </summary>
        public static string graphicsDeviceVendor => "none";
        /// <summary>
        /// The architecture and core count, where Unity names the processor model.
        /// </summary>
        public static string processorType =>
            System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
    }

    public static class ScreenCapture
    {
        // There is no renderer: the screenshot is an empty file of the asked name.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, Array.Empty<byte>());
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
    }
}
