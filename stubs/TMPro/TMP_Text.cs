// Stand-in for TextMeshPro (not TextMeshPro, not Unity): text components that hold a string and a
// colour, and the input field holding what was typed. Nothing is drawn. Written from the calls
// in src/.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        string m_Text = string.Empty;

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }
}
