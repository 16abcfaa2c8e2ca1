// Stand-in for Unity (not Unity): Animator as a store of controller parameters. No clips play;
// the scripts' Set calls land in the parameters, which the host can declare (the controller is
// authored content) and read back. Written from the calls in src/.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class Animator : Behaviour
    {
        // Without a declared controller any name is taken, with the type of the call that set it.
        bool hasController;
        Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
        Dictionary<string, float> values = new Dictionary<string, float>();
        Dictionary<string, int> triggerCounts = new Dictionary<string, int>();

        public bool applyRootMotion { get; set; }

        public AnimatorControllerParameter[] parameters
            => hasController
                ? types.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value }).ToArray()
                : new AnimatorControllerParameter[0];

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);

        // Moves the value toward the target, about two thirds of the way in dampTime.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            values.TryGetValue(name, out float current);
            float k = dampTime > 0f ? 1f - Mathf.Exp(-deltaTime / dampTime) : 1f;
            Set(name, AnimatorControllerParameterType.Float, current + (value - current) * k);
        }

        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);

        public void SetTrigger(string name)
        {
            if (!Set(name, AnimatorControllerParameterType.Trigger, 1f)) return;
            triggerCounts.TryGetValue(name, out int count);
            triggerCounts[name] = count + 1;
        }

        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0f);

        bool Set(string name, AnimatorControllerParameterType type, float value)
        {
            if (hasController && (!types.TryGetValue(name, out var declared) || declared != type))
            {
                Debug.LogWarning($"Parameter '{name}' does not exist.");
                return false;
            }
            types[name] = type;
            values[name] = value;
            return true;
        }

        // ---- Host side ----

        internal void Declare((string name, AnimatorControllerParameterType type)[] declared)
        {
            hasController = true;
            types.Clear();
            values.Clear();
            foreach (var (name, type) in declared)
            {
                types[name] = type;
                values[name] = 0f;
            }
        }

        internal object Value(string name)
        {
            if (!types.TryGetValue(name, out var type)) return null;
            float v = values[name];
            if (type == AnimatorControllerParameterType.Float) return v;
            if (type == AnimatorControllerParameterType.Int) return (int)v;
            return v != 0f;
        }

        internal int TriggerCount(string name) => triggerCounts.TryGetValue(name, out int count) ? count : 0;
    }
}
