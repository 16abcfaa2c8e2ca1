// Stand-in for Unity (not Unity): Rigidbody. Forces added between fixed steps are applied in the
// next one, which also adds gravity and moves the body; the body does not turn (nothing in src/
// reads a spin). Written from the calls in src/.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = FreezeRotationX | FreezeRotationY | FreezeRotationZ,
    }

    public class Rigidbody : Component
    {
        Vector3 pendingAcceleration;
        Vector3 pendingVelocityChange;

        public Vector3 linearVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force * (1f / mass); break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: pendingVelocityChange += force * (1f / mass); break;
                default: pendingVelocityChange += force; break;
            }
        }

        // Only the push through the centre: the stand-in's bodies do not turn.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        // Pushes away from the explosion (lowered by upwardsModifier), weaker with distance up
        // to radius; radius 0 gives the full force at any distance.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 body = transform.position;
            float distance = Vector3.Distance(body, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            AddForce((body - from).normalized * (explosionForce * falloff), mode);
        }

        // One fixed step: gravity and pending forces change the velocity, which moves the body.
        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                Vector3 a = pendingAcceleration + (useGravity ? Physics.gravity : Vector3.zero);
                linearVelocity = Frozen(linearVelocity + a * dt + pendingVelocityChange);
                transform.position += linearVelocity * dt;
            }
            pendingAcceleration = pendingVelocityChange = Vector3.zero;
        }

        // The vector without its frozen position axes.
        internal Vector3 Frozen(Vector3 v)
            => new Vector3(Has(RigidbodyConstraints.FreezePositionX) ? 0f : v.x,
                Has(RigidbodyConstraints.FreezePositionY) ? 0f : v.y,
                Has(RigidbodyConstraints.FreezePositionZ) ? 0f : v.z);

        bool Has(RigidbodyConstraints c) => (constraints & c) != 0;
    }
}
