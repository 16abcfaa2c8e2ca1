/*
 * In LateUpdate, eases the camera toward an offset that is rotated by the target's rotation, so it
 * stays behind the target as it turns. It also slerps its rotation to look at a point 1.5 units
 * above the target.
 */
using UnityEngine;

public class ThirdPersonCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 offset = new Vector3(0f, 4f, -6f);
    public float followSpeed = 10f;
    public float lookSpeed = 5f;

    private Vector3 currentVelocity;

    void LateUpdate()
    {
        if (target == null) return;

        // SmoothDamp for position
        Vector3 desiredPosition = target.position + target.rotation * offset;
        // The smooth time is 1/followSpeed, so the default of 10 gives about 0.1 s of lag.
        transform.position = Vector3.SmoothDamp(
            transform.position,
            desiredPosition,
            ref currentVelocity,
            1f / followSpeed
        );

        // Look at target smoothly
        Quaternion desiredRot = Quaternion.LookRotation(
            (target.position + Vector3.up * 1.5f) - transform.position
        );
        transform.rotation = Quaternion.Slerp(transform.rotation, desiredRot, lookSpeed * Time.deltaTime);
    }
}
