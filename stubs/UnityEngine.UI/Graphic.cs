// Stand-in for Unity's UI (not Unity): Graphic and Image. They only hold their colour; nothing
// is drawn. Written from the calls in src/.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Image : Graphic { }
}
