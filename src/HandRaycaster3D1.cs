/*
 * Each frame casts a ray from the mouse cursor, places a hand visual on whatever it hits, or at a
 * fixed distance along the ray on a miss, and scales it so its on-screen size stays steady. It
 * tracks the hovered KeypadButton, switching hover state only when the target changes, and presses
 * it on a left click.
 */
using UnityEngine;

public class HandRaycaster3D1 : MonoBehaviour
{
    [Header("Camera")]
    public Camera cam;

    [Header("Hand Visual")]
    public Transform handVisual;

    [Header("Raycast")]
    public float rayDistance = 5f;
    public LayerMask buttonLayerMask = ~0;

    public float defaultDistance = 3f;

    [Header("Screen-Size Settings")]
    [Tooltip("Distance where hand has its base scale.")]
    public float referenceDistance = 3f;

    private KeypadButton currentButton;
    /// <summary>
    /// Captured once at Start; every frame sets scale from it, so the factor never compounds.
    /// </summary>
    private Vector3 baseScale;

    private void Start()
    {
        if (cam == null)
            cam = Camera.main;

        if (handVisual != null)
            baseScale = handVisual.localScale;
    }

    private void Update()
    {
        if (cam == null || handVisual == null)
            return;

        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, rayDistance, buttonLayerMask))
        {
            // --- Рука находится точно на объекте ---
            handVisual.position = hit.point + hit.normal * 0.01f;
            // The hand sits 0.01 units off the surface along its normal and faces back toward the
            // camera rather than along the surface.
            handVisual.rotation = Quaternion.LookRotation(-cam.transform.forward, Vector3.up);

            // --- Масштаб по размеру экрана ---
            float dist = Vector3.Distance(cam.transform.position, handVisual.position);
            // Scale grows with distance so apparent size stays fixed: at 6 units with
            // referenceDistance 3 the hand is twice its base scale.
            float scaleFactor = dist / referenceDistance;
            handVisual.localScale = baseScale * scaleFactor;

            // --- Hover ---
            KeypadButton btn = hit.collider.GetComponent<KeypadButton>();

            // Hover calls fire only on change; a collider without KeypadButton yields null and
            // unhovers the previous button.
            if (btn != currentButton)
            {
                if (currentButton != null)
                    currentButton.SetHover(false);

                currentButton = btn;

                if (currentButton != null)
                    currentButton.SetHover(true);
            }

            // --- Нажатие ---
            if (Input.GetMouseButtonDown(0) && currentButton != null)
                currentButton.Press();
        }
        else
        {
            // --- Рука "в пустоту" на расстоянии defaultDistance ---
            handVisual.position = ray.origin + ray.direction * defaultDistance;
            handVisual.rotation = Quaternion.LookRotation(-cam.transform.forward, Vector3.up);

            float dist = defaultDistance;
            // On a miss the factor is constant, 1 with the default distances of 3 and 3.
            float scaleFactor = dist / referenceDistance;
            handVisual.localScale = baseScale * scaleFactor;

            if (currentButton != null)
            {
                currentButton.SetHover(false);
                currentButton = null;
            }
        }
    }
}
