// Stand-in for Unity's UI (not Unity): Selectable, Button and Slider. A click reaches a button
// through the host (UnityStandIn.Host.Click), as Unity's event system delivers it. Written from
// the calls in src/.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // UI controls sit on UI objects, which carry a RectTransform.
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        // A click does nothing on an inactive, disabled or non-interactable button.
        internal void Press()
        {
            if (!isActiveAndEnabled || !interactable) return;
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                this.value = m_Value;
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                this.value = m_Value;
            }
        }

        // Kept inside minValue..maxValue; changing either bound clamps the value again.
        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
        }
    }
}
