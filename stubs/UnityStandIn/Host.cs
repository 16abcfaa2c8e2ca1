// Stand-in for Unity (not Unity): the host's side of the engine. What Unity itself does for a
// game sits here: loading scenes built by callbacks, keeping prefab assets outside the scene,
// stepping frames and pressing keys and mouse buttons. Only the example, the tests and the
// stand-in use this class; the game's scripts never do.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static partial class Host
    {
        public const float FrameTime = 1f / 60f;

        // Empties the world: no objects, no scenes, time and input back to zero, logs cleared.
        public static void Reset()
        {
            Engine.DestroyAll(keepMarked: false);
            SceneManager.Reset();
            Time.Reset();
            InputState.Reset();
            Physics.Reset();
            Debug.lines.Clear();
            Application.quitRequested = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.width = 1920;
            Screen.height = 1080;
        }

        // Resets the world, lists one scene built by build and loads it.
        public static void Play(Action build, string sceneName = "Main")
        {
            Reset();
            AddScene(sceneName, build);
            SceneManager.LoadScene(0);
        }

        // Appends a scene to the build order; build makes its objects when it is loaded.
        public static void AddScene(string name, Action build) => SceneManager.buildScenes.Add((name, build));

        // Adds objects to the running scene as a scene load does: Awake and OnEnable run once
        // build has set their fields.
        public static void Build(Action build) => Engine.Build(build);

        // Makes a prefab asset: it lives outside the scene and gets no messages until instantiated.
        public static GameObject Prefab(Func<GameObject> build) => Engine.BuildAsset(build);

        public static void Step(float dt = FrameTime) => Engine.Step(dt);

        public static void Frames(int count, float dt = FrameTime)
        {
            for (int i = 0; i < count; i++) Engine.Step(dt);
        }

        public static void Seconds(float seconds, float dt = FrameTime)
            => Frames(Mathf.CeilToInt(seconds / dt - 1e-4f), dt);

        // Keys (mouse buttons are KeyCode.Mouse0 and up): a press shows in the next frame.
        public static void Hold(params KeyCode[] keys)
        {
            foreach (var k in keys) InputState.Queue(k, true, false);
        }

        public static void Release(params KeyCode[] keys)
        {
            foreach (var k in keys) InputState.Queue(k, false, false);
        }

        // Down in the next frame, up in the frame after it.
        public static void Press(params KeyCode[] keys)
        {
            foreach (var k in keys) InputState.Queue(k, true, true);
        }

        // No keyboard from now until the next reset: Keyboard.current is null.
        public static void UnplugKeyboard() => InputState.keyboardUnplugged = true;

        public static void MouseTo(float x, float y) => InputState.mousePosition = new Vector2(x, y);

        public static void MoveMouse(float dx, float dy) => InputState.mousePosition = new Vector2(InputState.mousePosition.x + dx, InputState.mousePosition.y + dy);

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        // Sets a serialized field by name, public or private, as the inspector does.
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new ArgumentException($"{target.GetType().Name} has no field '{field}'.");
        }

        public static bool QuitRequested => Application.quitRequested;

        public static IReadOnlyList<string> Logs => Debug.lines;
    }
}
