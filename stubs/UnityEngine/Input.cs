// Stands in for Unity's Input (GetAxis, GetKeyDown, GetMouseButtonDown), KeyCode and Cursor.
// Stand-in additions for the host: SetAxis (held value), PressKey / PressMouse (down for the next frame only).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState = CursorLockMode.None;
        public static bool visible = true;
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<int> pendingMouse = new HashSet<int>();
        static readonly HashSet<int> mouseDown = new HashSet<int>();

        /// <summary>
        /// An axis never set returns 0 here, unlike Unity, which throws an ArgumentException for an
        /// axis that is not set up. Values also come back exactly as set, without Unity's
        /// smoothing.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);

        // ---- stand-in additions ----

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void PressKey(KeyCode key) => pendingKeys.Add(key);
        public static void PressMouse(int button) => pendingMouse.Add(button);

        internal static void BeginFrame()
        {
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            mouseDown.UnionWith(pendingMouse);
            pendingMouse.Clear();
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            mouseDown.Clear();
        }

        internal static void ResetAll()
        {
            axes.Clear();
            pendingKeys.Clear();
            keysDown.Clear();
            pendingMouse.Clear();
            mouseDown.Clear();
        }
    }
}
