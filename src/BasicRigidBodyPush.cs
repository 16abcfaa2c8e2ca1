/*
 * Gives a horizontal impulse, scaled by strength, to non-kinematic rigidbodies on pushLayers that
 * this object's CharacterController walks into, but only while canPush is set.
 */
using UnityEngine;

public class BasicRigidBodyPush : MonoBehaviour
{
    public LayerMask pushLayers;
    public bool canPush;
    [Range(0.5f, 5f)] public float strength = 1.1f;

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (canPush) PushRigidBodies(hit);
    }

    void PushRigidBodies(ControllerColliderHit hit)
    {
        Rigidbody body = hit.collider.attachedRigidbody;

        if (body == null || body.isKinematic)
            return;

        // This is a bit test: a body on layer 8 gives 256, so the push goes ahead only when bit 8
        // is set in pushLayers.
        if ((1 << body.gameObject.layer & pushLayers.value) == 0)
            return;

        // Hits made while moving mostly downward are ignored, such as landing on a body.
        if (hit.moveDirection.y < -0.3f)
            return;

        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
        body.AddForce(pushDir * strength, ForceMode.Impulse);
    }
}
