// Stand-in for Unity (not Unity): the old Input class and KeyCode. Keys and the mouse are set by
// the host (UnityStandIn.Host); InputState holds that state for this class and for the Input
// System stand-in. A key counts as "down" only in the frame it went down.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds only some of Unity's key codes, but each value given here is the same number Unity
    /// uses for that key.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    internal static class InputState
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static List<(KeyCode key, bool press)> thisFrame = new List<(KeyCode, bool)>();
        static List<(KeyCode key, bool press)> nextFrame = new List<(KeyCode, bool)>();
        static Vector2 lastMousePosition;
        static readonly Dictionary<string, float> smoothed = new Dictionary<string, float>();

        internal static Vector2 mousePosition;
        internal static Vector2 mouseDelta;
        internal static Vector2 scroll;
        internal static Vector2 pendingScroll;
        internal static bool keyboardUnplugged;

        internal static bool Held(KeyCode k) => held.Contains(k);
        internal static bool Down(KeyCode k) => down.Contains(k);
        internal static bool Up(KeyCode k) => up.Contains(k);

        // Host side: a press shows in the next frame; a tap also releases in the frame after it.
        internal static void Queue(KeyCode key, bool press, bool releaseAfter)
        {
            thisFrame.Add((key, press));
            if (releaseAfter) nextFrame.Add((key, false));
        }

        internal static void BeginFrame(float dt)
        {
            down.Clear();
            up.Clear();
            foreach (var (key, press) in thisFrame)
            {
                if (press && held.Add(key)) down.Add(key);
                if (!press && held.Remove(key)) up.Add(key);
            }
            thisFrame = nextFrame;
            nextFrame = new List<(KeyCode, bool)>();

            mouseDelta = new Vector2(mousePosition.x - lastMousePosition.x, mousePosition.y - lastMousePosition.y);
            lastMousePosition = mousePosition;
            scroll = pendingScroll;
            pendingScroll = Vector2.zero;

            foreach (var axis in new[] { "Horizontal", "Vertical" })
            {
                float target = Input.GetAxisRaw(axis);
                smoothed.TryGetValue(axis, out float value);
                if (target != 0f && value != 0f && Math.Sign(target) != Math.Sign(value)) value = 0f;
                float step = 3f * dt;
                smoothed[axis] = Math.Abs(target - value) <= step ? target : value + Math.Sign(target - value) * step;
            }
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear();
            thisFrame.Clear(); nextFrame.Clear(); smoothed.Clear();
            mousePosition = lastMousePosition = mouseDelta = scroll = pendingScroll = Vector2.zero;
            keyboardUnplugged = false;
        }

        internal static float Smoothed(string axis) => smoothed.TryGetValue(axis, out float v) ? v : 0f;
    }

    public static class Input
    {
        // Unity's default input settings: the axes and buttons the scripts name.
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
            { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter } },
            { "Cancel", new[] { KeyCode.Escape } },
        };

        public static bool GetKey(KeyCode key) => InputState.Held(key);
        public static bool GetKeyDown(KeyCode key) => InputState.Down(key);
        public static bool GetKeyUp(KeyCode key) => InputState.Up(key);

        public static bool GetMouseButton(int button) => InputState.Held(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => InputState.Down(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => InputState.Up(KeyCode.Mouse0 + button);

        public static Vector3 mousePosition => new Vector3(InputState.mousePosition.x, InputState.mousePosition.y, 0f);

        public static bool GetButton(string buttonName) => Button(buttonName, InputState.Held);
        public static bool GetButtonDown(string buttonName) => Button(buttonName, InputState.Down);
        public static bool GetButtonUp(string buttonName) => Button(buttonName, InputState.Up);

        static bool Button(string name, Func<KeyCode, bool> test)
        {
            if (!buttons.TryGetValue(name, out var keys))
                throw new ArgumentException($"Input Button {name} is not setup.");
            return Array.Exists(keys, k => test(k));
        }

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                // This stub reads only the keyboard keys for these axes. Unity's default input
                // settings also feed Horizontal and Vertical from joystick axes.
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return InputState.mouseDelta.x * 0.1f;
                case "Mouse Y": return InputState.mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return InputState.scroll.y * 0.1f;
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        // Keyboard axes ramp toward their raw value (sensitivity and gravity 3, snapping on reversal).
        public static float GetAxis(string axisName)
            => axisName == "Horizontal" || axisName == "Vertical" ? InputState.Smoothed(axisName) : GetAxisRaw(axisName);

        static float Pair(KeyCode a, KeyCode b) => InputState.Held(a) || InputState.Held(b) ? 1f : 0f;
    }
}
