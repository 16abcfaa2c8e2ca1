// Stand-in for the Unity Input System package (not the package): input actions and action maps,
// built in code with key and mouse-button bindings and 2D vector composites. Enabled actions are
// polled once a frame, before the scripts' Update: performed fires when the value leaves rest or
// changes, canceled when it comes back to rest. Written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        static readonly List<InputAction> enabledActions = new List<InputAction>();

        static InputAction()
        {
            Engine.EarlyUpdate += () =>
            {
                foreach (var action in enabledActions.ToArray()) action.Poll();
            };
        }

        readonly List<KeyCode> buttons = new List<KeyCode>();
        readonly List<List<(string part, KeyCode key)>> composites = new List<List<(string, KeyCode)>>();
        // The current value: null at rest, a float for buttons, a Vector2 for a 2D vector.
        object value;

        internal InputAction(string name) => this.name = name;

        public string name { get; }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal void AddBinding(string path) => buttons.Add(Resolve(path));

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            if (composite != "2DVector") throw new NotSupportedException($"Composite '{composite}' is not supported by the stand-in.");
            var parts = new List<(string, KeyCode)>();
            composites.Add(parts);
            return new CompositeSyntax(parts);
        }

        public void Enable()
        {
            if (!enabledActions.Contains(this)) enabledActions.Add(this);
        }

        // An action still in progress is canceled.
        public void Disable()
        {
            enabledActions.Remove(this);
            Set(null);
        }

        void Poll() => Set(Read());

        void Set(object now)
        {
            if (Equals(now, value)) return;
            value = now;
            if (now == null) canceled?.Invoke(new CallbackContext(this));
            else performed?.Invoke(new CallbackContext(this));
        }

        // A 2D vector from keys is normalized; of several composites the first one held counts.
        object Read()
        {
            if (composites.Count == 0) return buttons.Exists(InputState.Held) ? 1f : (object)null;
            foreach (var parts in composites)
            {
                var v = new Vector2(Part(parts, "Right") - Part(parts, "Left"), Part(parts, "Up") - Part(parts, "Down"));
                float length = v.magnitude;
                if (length > 0f) return new Vector2(v.x / length, v.y / length);
            }
            return null;
        }

        static float Part(List<(string part, KeyCode key)> parts, string name)
            => parts.Exists(p => string.Equals(p.part, name, StringComparison.OrdinalIgnoreCase) && InputState.Held(p.key)) ? 1f : 0f;

        // Binding paths such as "<Keyboard>/w", "<Keyboard>/leftShift", "<Mouse>/rightButton".
        static KeyCode Resolve(string path)
        {
            int slash = path.IndexOf('/');
            string device = path.Substring(0, slash), control = path.Substring(slash + 1);
            if (device == "<Mouse>")
                return control switch
                {
                    "leftButton" => KeyCode.Mouse0,
                    "rightButton" => KeyCode.Mouse1,
                    "middleButton" => KeyCode.Mouse2,
                    _ => throw new ArgumentException($"Unknown binding path '{path}'.")
                };
            return (KeyCode)Enum.Parse(typeof(KeyCode), control, true);
        }

        public struct CallbackContext
        {
            readonly InputAction action;

            internal CallbackContext(InputAction action) => this.action = action;

            // At rest (in canceled) the value is the type's default.
            public TValue ReadValue<TValue>() where TValue : struct
                => action.value == null ? default : (TValue)action.value;
        }

        public struct CompositeSyntax
        {
            readonly List<(string, KeyCode)> parts;

            internal CompositeSyntax(List<(string, KeyCode)> parts) => this.parts = parts;

            public CompositeSyntax With(string name, string binding)
            {
                parts.Add((name, Resolve(binding)));
                return this;
            }
        }
    }

    public class InputActionMap
    {
        readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name) => this.name = name;

        public string name { get; }

        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name);
            if (binding != null) action.AddBinding(binding);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());

        public void Disable() => actions.ForEach(a => a.Disable());
    }
}
