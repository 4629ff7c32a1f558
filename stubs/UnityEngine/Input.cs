// Stand-in for UnityEngine.Input and Cursor (the Unity engine is not available here). The host
// moves the mouse and presses buttons and keys; "down" and "up" are reported for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly List<(KeyCode key, bool down)> s_Queue = new List<(KeyCode, bool)>();
        private static Vector3 s_Mouse;
        private static Vector3 s_PendingMouse;
        private static Vector3 s_LastMouse;
        private static float s_PendingScroll;

        public static Vector3 mousePosition => s_Mouse;
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => s_Held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => s_Down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => s_Up.Contains(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return (s_Mouse.x - s_LastMouse.x) * 0.1f;
                case "Mouse Y": return (s_Mouse.y - s_LastMouse.y) * 0.1f;
                case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
                case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
            }
            return 0f;
        }

        // ---- host side

        /// <summary>Moves the mouse (screen pixels, origin bottom left); seen from the next frame.</summary>
        public static void HostMoveMouse(float x, float y) { s_PendingMouse = new Vector3(x, y, 0f); }

        /// <summary>Presses (down = true) or releases a key or mouse button (KeyCode.Mouse0 + n).</summary>
        public static void HostSetKey(KeyCode key, bool down) { s_Queue.Add((key, down)); }

        internal static void BeginFrame()
        {
            s_LastMouse = s_Mouse;
            s_Mouse = s_PendingMouse;
            mouseScrollDelta = new Vector2(0f, s_PendingScroll);
            s_PendingScroll = 0f;
            // A press and a release queued for the same frame: the release waits for the next one.
            var later = new List<(KeyCode, bool)>();
            foreach (var (key, down) in s_Queue)
            {
                if (down)
                {
                    if (s_Up.Contains(key) || s_Down.Contains(key)) { later.Add((key, down)); continue; }
                    if (s_Held.Add(key)) s_Down.Add(key);
                }
                else
                {
                    if (s_Down.Contains(key)) { later.Add((key, down)); continue; }
                    if (s_Held.Remove(key)) s_Up.Add(key);
                }
            }
            s_Queue.Clear();
            s_Queue.AddRange(later);
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Queue.Clear();
            s_Mouse = s_PendingMouse = s_LastMouse = Vector3.zero;
            s_PendingScroll = 0f;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
