/*
 * Each frame casts a ray from the camera, including trigger colliders, and keeps the IInteractable
 * found on the hit object or one of its parents; pressing the key calls Interact on it with this
 * GameObject.
 */
using UnityEngine;

public class PlayerInteractor : MonoBehaviour
{
    public Camera cam;
    public KeyCode interactKey = KeyCode.E;
    public float interactDistance = 3f;
    public LayerMask interactMask = ~0; // все слои

    private IInteractable current;

    void Awake()
    {
        if (cam == null) cam = Camera.main;
    }

    void Update()
    {
        if (cam == null) return;

        // Cleared every frame, so a target is kept only while the ray is hitting it.
        current = null;

        // Raycast из камеры
        if (Physics.Raycast(
                cam.transform.position,
                cam.transform.forward,
                out var hit,
                interactDistance,
                interactMask,
                QueryTriggerInteraction.Collide))
        {
            current = hit.collider.GetComponentInParent<IInteractable>();
        }

        // Нажатие E
        if (Input.GetKeyDown(interactKey) && current != null)
        {
            current.Interact(gameObject);
        }
    }
}
