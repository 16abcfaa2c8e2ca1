// Stand-in for Unity (not Unity): colliders. Each turns its settings and its transform's
// position, rotation and scale into a world shape for the physics stand-in. Written from the
// calls in src/.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled
        {
            get => SelfEnabled;
            set => SetEnabled(value);
        }

        public bool isTrigger { get; set; }

        // The rigidbody on this object or on the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        // The point of the collider nearest to position (position itself when inside).
        public Vector3 ClosestPoint(Vector3 position) => WorldShape().ClosestPoint(position);

        internal abstract Shape WorldShape();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape WorldShape()
            => Shape.Box(transform.TransformPoint(center), transform.rotation, Shape.Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override Shape WorldShape()
        {
            Vector3 s = Shape.Abs(transform.lossyScale);
            Vector3 c = transform.TransformPoint(center);
            return Shape.Capsule(c, c, radius * Math.Max(s.x, Math.Max(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1; // 0 = X, 1 = Y, 2 = Z

        internal override Shape WorldShape()
        {
            Vector3 s = Shape.Abs(transform.lossyScale);
            float along = direction == 0 ? s.x : direction == 1 ? s.y : s.z;
            float across = direction == 0 ? Math.Max(s.y, s.z) : direction == 1 ? Math.Max(s.x, s.z) : Math.Max(s.x, s.y);
            Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
            float r = radius * across;
            Vector3 c = transform.TransformPoint(center), end = axis * Math.Max(0f, height * along * 0.5f - r);
            return Shape.Capsule(c - end, c + end, r);
        }
    }
}
