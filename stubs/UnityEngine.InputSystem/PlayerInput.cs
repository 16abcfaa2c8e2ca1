// Stand-in for the Unity Input System package (not the package): the PlayerInput component.
// There is one keyboard and mouse and no other device, so control schemes never switch.
// Written from the calls in src/.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public bool neverAutoSwitchControlSchemes { get; set; }
    }
}
