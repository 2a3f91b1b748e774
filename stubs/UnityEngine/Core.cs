// Stands in for Unity's Time, Application (with NetworkReachability) and Debug (logging to the console).
using System;

namespace UnityEngine
{
    public static class Time
    {
        // Set by the player loop (UnityHost.Frame): a fixed 0.05 s frame, FixedUpdate once a frame.
        public static float deltaTime { get; internal set; } = 0.05f;
        public static float fixedDeltaTime { get; internal set; } = 0.05f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;

        /// <summary>Settable in the stand-in (the host simulates losing the connection).</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Stand-in addition: set by Quit().</summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit() => QuitRequested = true;

        internal static void ResetAll()
        {
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            QuitRequested = false;
        }
    }

    public static class Debug
    {
        /// <summary>Stand-in addition: silences the console (tests).</summary>
        public static bool Quiet;

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);

        static void Write(string prefix, object message)
        {
            if (!Quiet) Console.WriteLine(prefix + (message ?? "Null"));
        }
    }
}
