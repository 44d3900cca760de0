// Stand-in for the Unity engine: Input, fed by the host's typed keys and clicks. "Down" holds for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Escape, Space, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> _pending = new List<(KeyCode, bool)>();

        /// <summary>Host side: the key goes down (or up) at the start of the next frame.</summary>
        public static void SetKey(KeyCode key, bool down) => _pending.Add((key, down));

        internal static void Reset() { _held.Clear(); _down.Clear(); _pending.Clear(); }

        internal static void BeginFrame()
        {
            _down.Clear();
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var (key, down) in pending)
            {
                // a key pressed and released in the same batch stays down this frame, the release waits a frame
                if (down) { if (_held.Add(key)) _down.Add(key); }
                else if (_down.Contains(key)) _pending.Add((key, false));
                else _held.Remove(key);
            }
        }

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool anyKeyDown => _down.Count > 0;
        /// <summary>
        /// Always 0 here, unlike Unity, which counts the current touches.
        /// </summary>
        public static int touchCount => 0;

        static KeyCode[] Button(string name)
        {
            switch (name)
            {
                case "Jump": return new[] { KeyCode.Space };
                case "Fire1": return new[] { KeyCode.Mouse0, KeyCode.LeftControl };
                // An unknown button logs an error and matches no key, unlike Unity, which throws
                // an ArgumentException.
                default: Debug.LogError("Input Button " + name + " is not setup."); return new KeyCode[0];
            }
        }
        public static bool GetButton(string name) { foreach (KeyCode k in Button(name)) if (GetKey(k)) return true; return false; }
        public static bool GetButtonDown(string name) { foreach (KeyCode k in Button(name)) if (GetKeyDown(k)) return true; return false; }

        public static float GetAxisRaw(string axis)
        {
            // An unknown axis gives 0 here, unlike Unity, which throws an ArgumentException.
            float v = 0f;
            if (axis == "Horizontal") { if (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow)) v += 1f; if (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow)) v -= 1f; }
            else if (axis == "Vertical") { if (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow)) v += 1f; if (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow)) v -= 1f; }
            return v;
        }
    }
}
