// Stand-in for Unity (not Unity): physics queries (Raycast, OverlapSphere, CheckSphere), ignored
// collider pairs and the fixed step: bodies fall and move, are pushed out of solid colliders
// (losing the speed into them, with friction), and collision and trigger messages are sent as
// contacts start, last and end. Written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>
    /// Has only the collider, point, normal, distance and rigidbody. Unity's RaycastHit also gives
    /// transform, triangleIndex, textureCoord and more.
    /// </summary>
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 point { get; }

        // Points away from the other collider, towards the one receiving the message.
        public Vector3 normal { get; }
    }

    // What a collision message tells about the other collider.
    public class Collision
    {
        /// <summary>
        /// Each message holds exactly one contact point, while Unity may report several for one
        /// collision. Unity's relativeVelocity, impulse, gameObject and contacts members are absent
        /// here.
        /// </summary>
        readonly ContactPoint[] contacts;

        internal Collision(Collider other, ContactPoint contact)
        {
            collider = other;
            contacts = new[] { contact };
        }

        public Collider collider { get; }
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2); // every layer but "Ignore Raycast"
        const int AllLayers = ~0;
        const float ContactOffset = 0.01f;
        /// <summary>
        /// Every pair gets this one friction and no bounce, whereas Unity takes friction and
        /// bounciness from the colliders' physic materials.
        /// </summary>
        const float Friction = 0.6f;

        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider a, Collider b)> triggerPairs = new Dictionary<(int, int), (Collider, Collider)>();
        static HashSet<(int, int)> collisionPairs = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // ---- Queries (UseGlobal hits triggers, as Unity's default setting does) ----

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // The nearest collider the ray enters within maxDistance; colliders holding the origin are missed.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f) return false;
            bool found = false;
            foreach (var c in Query(layerMask, queryTriggerInteraction))
            {
                if (!c.WorldShape().Raycast(origin, dir, out float distance, out Vector3 normal) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                hitInfo = new RaycastHit(c, origin + dir * distance, normal, distance);
                found = true;
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var sphere = Shape.Capsule(position, position, radius);
            return Query(layerMask, queryTriggerInteraction).Where(c => Shape.Touch(sphere, c.WorldShape(), 0f, out _)).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        // The pair no longer collides nor triggers.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        static List<Collider> Live() => Engine.FindAll(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled).ToList();

        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction q)
            => Live().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static bool IsLive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // Solid colliders a character controller runs into: not its own object's, not ignored ones.
        internal static List<Collider> Blockers(CharacterController cc)
        {
            var body = cc.attachedRigidbody;
            return Live().Where(c => !c.isTrigger && !c.transform.IsChildOf(cc.transform)
                && (body == null || c.attachedRigidbody != body) && !ignored.Contains(Key(cc, c))).ToList();
        }

        // ---- The fixed step ----

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Engine.FindAll(typeof(Rigidbody), false).ToList())
                body.Integrate(dt);

            var live = Live();
            var shapes = live.Select(c => c.WorldShape()).ToArray();
            var bodies = live.Select(c => c.attachedRigidbody).ToArray();
            var touching = new Dictionary<(int, int), (Collider a, Collider b, Contact contact)>();
            for (int i = 0; i < live.Count; i++)
            {
                var body = bodies[i];
                if (live[i].isTrigger || body == null || body.isKinematic) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (b.isTrigger || bodies[j] == body || ignored.Contains(Key(a, b))) continue;
                    if (!Shape.Touch(shapes[i], shapes[j], ContactOffset, out Contact contact)) continue;
                    if (contact.depth > 0f)
                    {
                        PushOut(body, contact);
                        for (int k = 0; k < live.Count; k++)
                            if (bodies[k] == body) shapes[k] = live[k].WorldShape();
                    }
                    if (!touching.ContainsKey(Key(a, b))) touching[Key(a, b)] = (a, b, contact);
                }
            }

            var inside = new Dictionary<(int, int), (Collider a, Collider b)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject || !HasBody(a, bodies[i]) && !HasBody(b, bodies[j])) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j] || ignored.Contains(Key(a, b))) continue;
                    if (Shape.Touch(shapes[i], shapes[j], 0f, out Contact c) && c.depth > 0f) inside[Key(a, b)] = (a, b);
                }

            foreach (var pair in inside)
            {
                string message = triggerPairs.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                Notify(pair.Value.a, message, pair.Value.b);
                Notify(pair.Value.b, message, pair.Value.a);
            }
            foreach (var pair in triggerPairs)
            {
                // A collider that was destroyed, disabled or deactivated while inside gets no exit.
                if (inside.ContainsKey(pair.Key) || !IsLive(pair.Value.a) || !IsLive(pair.Value.b)) continue;
                Notify(pair.Value.a, "OnTriggerExit", pair.Value.b);
                Notify(pair.Value.b, "OnTriggerExit", pair.Value.a);
            }
            triggerPairs = inside;

            // Only OnCollisionEnter is sent, once when a pair starts touching. Unlike Unity, this
            // stub never sends OnCollisionStay or OnCollisionExit.
            foreach (var pair in touching)
            {
                if (collisionPairs.Contains(pair.Key)) continue;
                var (a, b, contact) = pair.Value;
                Notify(a, "OnCollisionEnter", new Collision(b, new ContactPoint(contact.point, contact.normal)));
                Notify(b, "OnCollisionEnter", new Collision(a, new ContactPoint(contact.point, -contact.normal)));
            }
            collisionPairs = new HashSet<(int, int)>(touching.Keys);
        }

        static bool HasBody(Collider c, Rigidbody body) => body != null || c is CharacterController;

        // Moves the body out along the contact normal and takes away its speed into the surface,
        // and as much sideways speed as friction allows.
        static void PushOut(Rigidbody body, Contact contact)
        {
            body.transform.position += body.Frozen(contact.normal * contact.depth);
            Vector3 v = body.linearVelocity;
            float into = Shape.Dot(v, contact.normal);
            if (into >= 0f) return;
            v -= contact.normal * into;
            float slide = v.magnitude;
            if (slide > 0f) v -= v * (Math.Min(slide, -into * Friction) / slide);
            body.linearVelocity = body.Frozen(v);
        }

        // Sends a message to the collider's object, and to its rigidbody's object when that is another.
        static void Notify(Collider self, string message, object arg)
        {
            Engine.SendToObject(self.gameObject, message, arg);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.SendToObject(body.gameObject, message, arg);
        }

        internal static void Reset()
        {
            ignored.Clear();
            triggerPairs.Clear();
            collisionPairs.Clear();
        }
    }
}
