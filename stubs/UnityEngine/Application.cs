// Stand-in for Unity's UnityEngine.Application (UnityEngine.CoreModule): folders on disk, quitting ends the frame loop.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        /// <summary>Environment variable naming the folder used as persistentDataPath (PlayerPrefs live there too).</summary>
        public const string PersistentDataPathVariable = "STUDIO2_PERSISTENT_DATA_PATH";

        /// <summary>Environment variable naming the folder used as streamingAssetsPath.</summary>
        public const string StreamingAssetsPathVariable = "STUDIO2_STREAMING_ASSETS_PATH";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        public static string companyName => "Jalvorix";

        public static string productName => "Studio2";

        public static bool isPlaying => true;

        public static bool isFocused => true;

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), companyName, productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(StreamingAssetsPathVariable);
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : path;
            }
        }

        /// <summary>Opens the address in the user's browser in Unity; the headless stand-in has none and does nothing.</summary>
        public static void OpenURL(string url)
        {
        }

        public static void Quit() => UnityPlayerLoop.RequestQuit();

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}
