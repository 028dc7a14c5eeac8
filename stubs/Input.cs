// Stand-in for UnityEngine.Input: the pointer is the mouse's left button (no touches), keys from the host's queue.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }
    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static bool held, down, up;
        internal static Vector3 pointer;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Always true here, whereas Unity reports whether a mouse is attached.
        /// </summary>
        public static bool mousePresent { get { return true; } }
        public static Vector3 mousePosition { get { return pointer; } }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool anyKey { get { return held || keys.Count > 0; } }
        public static bool anyKeyDown { get { return down || keys.Count > 0; } }
    }
}
