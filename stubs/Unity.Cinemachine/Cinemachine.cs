// Stand-in for the Cinemachine package (not the package): virtual cameras as plain components.
// Nothing renders and no brain moves the real camera; the scripts set priorities and targets and
// shake the FreeLook rigs' composer offsets. Written from the calls in src/.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public int Priority { get; set; }
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
    }

    // A three-rig orbit camera; its rigs are child objects, each with a composer, made the first
    // time one is asked for.
    public class CinemachineFreeLook : MonoBehaviour
    {
        Transform[] rigs;

        public Transform GetRig(int i)
        {
            if (rigs == null)
            {
                rigs = new Transform[3];
                string[] names = { "TopRig", "MiddleRig", "BottomRig" };
                for (int r = 0; r < 3; r++)
                {
                    var rig = new GameObject(names[r]);
                    rig.transform.SetParent(transform, false);
                    rig.AddComponent<CinemachineComposer>();
                    rigs[r] = rig.transform;
                }
            }
            return rigs[i];
        }
    }

    public class CinemachineComposer : MonoBehaviour
    {
        public Vector3 m_TrackedObjectOffset;
    }
}
