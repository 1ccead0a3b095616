// Stand-in for the engine's Application, SystemInfo, Debug and WWW.EscapeURL, driven by the
// StubEngine settings; OpenURL and Quit are recorded for tests and printed.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxEditor,
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        /// <summary>Every URL passed to OpenURL, oldest first (for tests).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>Set once Quit is called (for the host and tests).</summary>
        public static bool QuitRequested;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(StubEngine.DataPath);
                return StubEngine.DataPath;
            }
        }

        public static string version => StubEngine.Version;
        public static bool isEditor => StubEngine.IsEditor;
        public static RuntimePlatform platform => isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.Android;

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            StubEngine.Output?.Invoke("OpenURL: " + url);
        }

        public static void Quit()
        {
            QuitRequested = true;
            StubEngine.Output?.Invoke("Quit");
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in device";
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public static class Debug
    {
        /// <summary>Always true in the editor, as in the engine.</summary>
        public static bool isDebugBuild => StubEngine.DevelopmentBuild || StubEngine.IsEditor;

        public static void Log(object message) => StubEngine.Output?.Invoke(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogError(object message) => Log("Error: " + message);
    }

    public static class WWW
    {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
