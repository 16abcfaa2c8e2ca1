using UnityEngine;
using UnityEngine.InputSystem;

public class MobileDisableAutoSwitchControls : MonoBehaviour
{
#if (UNITY_IOS || UNITY_TVOS || UNITY_ANDROID) && !UNITY_EDITOR
    void OnEnable() =>
        GetComponent<PlayerInput>().neverAutoSwitchControlSchemes = true;
#endif
}
