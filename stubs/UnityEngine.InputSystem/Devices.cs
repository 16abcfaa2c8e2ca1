// Stand-in for the Unity Input System package (not the package): the keyboard and the mouse,
// read from the key and mouse state the host sets (UnityEngine.InputState). Written from the
// calls in src/.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        Keyboard() { }

        // One keyboard is attached unless the host unplugged it (then null, as in a gamepad run).
        public static Keyboard current => InputState.keyboardUnplugged ? null : attached;
        static readonly Keyboard attached = new Keyboard();

        public KeyControl aKey { get; } = new KeyControl(KeyCode.A);
        public KeyControl dKey { get; } = new KeyControl(KeyCode.D);
        public KeyControl jKey { get; } = new KeyControl(KeyCode.J);
        public KeyControl kKey { get; } = new KeyControl(KeyCode.K);
        public KeyControl qKey { get; } = new KeyControl(KeyCode.Q);
        public KeyControl sKey { get; } = new KeyControl(KeyCode.S);
        public KeyControl wKey { get; } = new KeyControl(KeyCode.W);
    }

    public class Mouse
    {
        Mouse() { }

        // One mouse is always attached.
        public static Mouse current { get; } = new Mouse();

        // How far the pointer moved since the last frame, in pixels.
        public Vector2Control delta { get; } = new Vector2Control(() => InputState.mouseDelta);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        readonly KeyCode key;

        internal KeyControl(KeyCode key) => this.key = key;

        public bool isPressed => InputState.Held(key);

        // True only in the frame the key went down.
        public bool wasPressedThisFrame => InputState.Down(key);
    }

    public class Vector2Control
    {
        readonly Func<Vector2> read;

        internal Vector2Control(Func<Vector2> read) => this.read = read;

        public Vector2 ReadValue() => read();
    }
}
