/*
 * Moves the object forward along its own local axis at a frame-rate-independent speed, and
 * destroys it once it is more than maxDistance from where it started.
 */
using UnityEngine;

public class CarMovement : MonoBehaviour
{
    public float speed = 10f;
    public float maxDistance = 10f;
    private Vector3 startPosition;

    void Start()
    {
        startPosition = transform.position;
    }

    void Update()
    {
        transform.Translate(Vector3.forward * speed * Time.deltaTime);

        float distance = Vector3.Distance(startPosition, transform.position);
        if (distance > maxDistance)
        {
            Destroy(gameObject);
        }
    }
}
