// Stand-in for Unity (not Unity): UnityAction and UnityEvent, a list of listeners called in the
// order they were added. Written from the calls in src/.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        // Removes every entry of the same method on the same target.
        public void RemoveListener(UnityAction call) => listeners.RemoveAll(l => l == call);

        public void RemoveAllListeners() => listeners.Clear();

        // Listeners added or removed by a listener take effect from the next Invoke.
        public void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }
}
