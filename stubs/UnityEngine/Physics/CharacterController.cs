// Stand-in for Unity (not Unity): CharacterController, an upright capsule moved by Move. A move
// goes in three passes: up (by the upward motion plus stepOffset when it walks sideways), sideways,
// then down by the downward motion plus the lift; in each the capsule is pushed out of the solid
// colliders it runs into, so it slides along walls, climbs steps and stops on the ground.
// Written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        const float Skin = 1e-3f;

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; } = Vector3.zero;
        public float stepOffset { get; set; } = 0.3f;

        // Whether the last Move ended with its downward pass stopped by something below.
        public bool isGrounded { get; private set; }

        internal override Shape WorldShape()
        {
            Vector3 s = Shape.Abs(transform.lossyScale);
            float r = radius * Math.Max(s.x, s.z);
            Vector3 c = transform.TransformPoint(center), end = Vector3.up * Math.Max(0f, height * s.y * 0.5f - r);
            return Shape.Capsule(c - end, c + end, r);
        }

        public void Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return;
            }
            var solids = Physics.Blockers(this);
            var hits = new List<(Collider collider, Vector3 direction)>();
            Vector3 side = new Vector3(motion.x, 0f, motion.z);
            float lift = side.sqrMagnitude > 1e-12f ? stepOffset : 0f;
            float rise = Sweep(Vector3.up * (Math.Max(motion.y, 0f) + lift), solids, hits, out _);
            Sweep(side, solids, hits, out _);
            Sweep(Vector3.down * (Math.Max(-motion.y, 0f) + Mathf.Clamp(rise - Math.Max(motion.y, 0f), 0f, lift)), solids, hits, out bool below);
            isGrounded = below;
            foreach (var (collider, direction) in hits)
                Engine.SendToObject(gameObject, "OnControllerColliderHit", new ControllerColliderHit(collider, direction));
        }

        // Moves by motion in steps of at most half the radius, pushing the capsule out of the
        // solids after each (what it touches within Skin counts as hit); returns how far it got
        // along the motion.
        float Sweep(Vector3 motion, List<Collider> solids, List<(Collider, Vector3)> hits, out bool below)
        {
            below = false;
            float length = motion.magnitude;
            if (length < 1e-6f) return 0f;
            Vector3 dir = motion * (1f / length), start = transform.position;
            int steps = Mathf.Clamp(Mathf.CeilToInt(length / Math.Max(radius * 0.5f, 0.01f)), 1, 200);
            for (int i = 0; i < steps; i++)
            {
                transform.position += motion * (1f / steps);
                for (int pass = 0; pass < 4; pass++)
                {
                    bool pushed = false;
                    foreach (var other in solids)
                    {
                        if (!Shape.Touch(WorldShape(), other.WorldShape(), Skin, out Contact c)) continue;
                        if (c.depth > 1e-5f)
                        {
                            transform.position += c.normal * c.depth;
                            pushed = true;
                        }
                        if (c.normal.y > 0.1f) below = true;
                        if (!hits.Contains((other, dir))) hits.Add((other, dir));
                    }
                    if (!pushed) break;
                }
            }
            return Shape.Dot(transform.position - start, dir);
        }
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(Collider collider, Vector3 moveDirection)
        {
            this.collider = collider;
            this.moveDirection = moveDirection;
        }

        public Collider collider { get; }

        // The direction of the pass of the move that ran into the collider.
        public Vector3 moveDirection { get; }
    }
}
