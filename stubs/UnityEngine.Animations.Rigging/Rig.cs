// Stand-in for the Animation Rigging package (not the package): a rig's weight, kept in 0..1.
// Nothing poses bones here. Written from the calls in src/.
namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        float m_Weight = 1f;

        public float weight
        {
            get => m_Weight;
            set => m_Weight = Mathf.Clamp01(value);
        }
    }
}
