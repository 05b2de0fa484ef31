// Stand-in for Unity's Input: keys, mouse, touches and axes, fed by the host (the start or a test)
// through the Feed* methods; "down" and "up" states last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static readonly HashSet<string> _buttonsDown = new HashSet<string>();
        static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; }
        public static bool anyKeyDown { get { return _down.Count > 0 || _buttonsDown.Count > 0; } }
        public static bool anyKey { get { return _held.Count > 0; } }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index) { return _touches[index]; }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        public static bool GetMouseButton(int button) { return _held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return _down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return _up.Contains(KeyCode.Mouse0 + button); }

        public static bool GetButtonDown(string buttonName) { return _buttonsDown.Contains(buttonName); }

        public static float GetAxis(string axisName)
        {
            float v;
            // An axis that was never fed gives 0 here, whereas Unity throws an ArgumentException
            // for an axis that is not set up in its input settings.
            return _axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        /// <summary>
        /// Unity's GetAxis smooths keyboard and joystick input while GetAxisRaw does not; this stub
        /// returns the same fed value from both.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        #region host

        /// <summary>A key (or mouse button) goes down; it stays held until FeedKeyUp.</summary>
        public static void FeedKeyDown(KeyCode key)
        {
            if (_held.Add(key)) _down.Add(key);
        }

        public static void FeedKeyUp(KeyCode key)
        {
            if (_held.Remove(key)) _up.Add(key);
        }

        public static void FeedButtonDown(string buttonName) { _buttonsDown.Add(buttonName); }

        public static void FeedMousePosition(Vector3 position) { mousePosition = position; }

        public static void FeedAxis(string axisName, float value) { _axes[axisName] = value; }

        public static void FeedTouches(params Touch[] touches) { _touches = touches; }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            _buttonsDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            _held.Clear();
            _axes.Clear();
            _touches = new Touch[0];
        }

        #endregion
    }
}
