// Stand-in for the engine's Application, Debug, Time, Screen and SystemInfo: values from EngineHost, logs to text.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>EngineHost.PersistentDataPath; the folder exists, as on a device.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = EngineHost.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => EngineHost.StreamingAssetsPath;

        public static string identifier => EngineHost.Identifier;

        /// <summary>There is no browser: the URL is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>
        /// Does nothing in this stub, while Unity uses it to set which stack trace goes with log
        /// messages of the given type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2,
    }

    /// <summary>Writes one line per call through EngineHost.Log (Console.Out by default).</summary>
    public static class Debug
    {
        public static void Log(object message) => EngineHost.WriteLog(Text(message));

        public static void LogWarning(object message) => EngineHost.WriteLog("Warning: " + Text(message));

        public static void LogError(object message) => EngineHost.WriteLog("Error: " + Text(message));

        public static void LogException(Exception exception) => LogError(exception.ToString());

        private static string Text(object message) => message?.ToString() ?? "Null";
    }

    /// <summary>Advanced by EngineHost.Frame.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width => EngineHost.ScreenWidth;

        public static int height => EngineHost.ScreenHeight;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        /// <summary>Set by the host; a desktop has none.</summary>
        public static bool supportsGyroscope { get; set; }
    }
}
