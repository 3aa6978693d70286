// Stand-in for Unity's engine (UnityEngine): Input, whose key and mouse events the host sets for
// one frame (the device's part), and KeyCode with Unity's values.
using System.Collections.Generic;

namespace UnityEngine {
    public class Input {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly bool[] down = new bool[3], up = new bool[3];
        static Vector2 scroll;

        /// <summary>
        /// Mouse buttons do not set KeyCode.Mouse0 to Mouse2 here, as they do in Unity.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && down[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && up[button];
        public static Vector2 mouseScrollDelta => scroll;

        public static void PressKey(KeyCode key) => keys.Add(key);
        public static void PressMouseButton(int button) => down[button] = true;
        public static void ReleaseMouseButton(int button) => up[button] = true;
        public static void ScrollMouse(Vector2 delta) => scroll = delta;

        internal static void Clear() {
            keys.Clear();
            for (int i = 0; i < 3; i++) down[i] = up[i] = false;
            scroll = default;
        }
    }

    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
