// Stand-in for Unity's engine (UnityEngine): Time, advanced by a fixed step each frame the host runs.
namespace UnityEngine {
    public class Time {
        internal static double t, ut;
        static float dt, udt;

        public static float time => (float)t;
        public static float deltaTime => dt;
        public static float unscaledTime => (float)ut;
        public static float unscaledDeltaTime => udt;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void Advance() {
            // Without a capture frame rate each frame lasts exactly 1/30 s here, whereas Unity
            // measures the real time elapsed.
            udt = 1f / (captureFramerate > 0 ? captureFramerate : 30);
            dt = udt * timeScale;
            t += dt;
            ut += udt;
            frameCount++;
        }
        internal static void Reset() {
            t = ut = 0;
            dt = udt = 0;
            timeScale = 1;
            frameCount = 0;
            captureFramerate = 0;
        }
    }
}
