/*
 * Each frame casts a ray from the center of the camera's view. When it hits a collider carrying a
 * KeypadButton within interactDistance, it keeps that button and presses it on the interact key.
 */
using System.Xml.Serialization;
using TMPro;
using UnityEngine;

public class PlayerRayInteractor : MonoBehaviour
{
    [Header("Raycast Settings")]
    public Camera cam;
    public float interactDistance = 3f;
    public KeyCode interactKey = KeyCode.E;

    [Tooltip("Optional: leave at -1 to hit everything. Otherwise set to a layer mask for interactable objects.")]
    public LayerMask interactLayerMask = ~0;

    [Header("Debug")]
    public bool showDebugRay = true;

    KeypadButton currentButton;

    void Start()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
    }


    void Update()
    {
        

        // Viewport (0.5, 0.5) is the screen center, so interaction follows where the camera points
        // rather than the mouse.
        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        bool hitSomething = Physics.Raycast(ray, out RaycastHit hit, interactDistance, interactLayerMask);

        if (showDebugRay)
        {
            Debug.DrawRay(ray.origin, ray.direction * interactDistance,
                          hitSomething ? Color.green : Color.red);
        }

        if (hitSomething)
        {
            // Only the hit collider's own GameObject is searched, so a KeypadButton on a parent is
            // not found.
            KeypadButton button = hit.collider.GetComponent<KeypadButton>();
            if (button != null)
            {
                currentButton = button;

                if (Input.GetKeyDown(interactKey))
                {
                    currentButton.Press();
                }
                return;
            }
        }
        // Cleared whenever the ray misses or hits something without a KeypadButton.
        currentButton = null;
    }
}
