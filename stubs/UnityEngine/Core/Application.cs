// Stand-in for Unity's engine (UnityEngine): Application (platform and log event), Screen and
// Random, with the values the host sets.
namespace UnityEngine {
    public class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// This is settable so the host can pick the platform. Unity's Application.platform is
        /// read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;
        internal static void Logged(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public enum RuntimePlatform {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Screen {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static float dpi { get; set; }
        public static bool fullScreen { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Random {
        /// <summary>
        /// The fixed seed 0 repeats the same values on every run, whereas Unity seeds its Random
        /// differently at each start.
        /// </summary>
        internal static System.Random source = new System.Random(0);
        public static float value => (float)source.NextDouble();
    }
}
