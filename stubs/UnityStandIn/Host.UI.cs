// Stand-in for Unity (not Unity): the host's side of the UI, doing what Unity's event system does
// when the player uses the mouse on the UI: clicking buttons and sending pointer enter, exit,
// down and up to an object's handlers. A handler's exception is logged and the others still run.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStandIn
{
    public static partial class Host
    {
        // Fires onClick when the button is active, enabled and interactable.
        public static void Click(Button button) => Deliver(() => button.Press());

        public static void PointerEnter(GameObject target) => Pointer<IPointerEnterHandler>(target, (h, e) => h.OnPointerEnter(e));
        public static void PointerExit(GameObject target) => Pointer<IPointerExitHandler>(target, (h, e) => h.OnPointerExit(e));
        public static void PointerDown(GameObject target) => Pointer<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));
        public static void PointerUp(GameObject target) => Pointer<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));

        // Every active and enabled component of the object that handles the event gets it.
        static void Pointer<T>(GameObject target, Action<T, PointerEventData> call) where T : class
        {
            var data = new PointerEventData();
            foreach (var c in target.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    Deliver(() => call(handler, data));
        }

        static void Deliver(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
