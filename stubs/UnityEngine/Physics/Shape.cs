// Stand-in for Unity (not Unity): the geometry under the physics stand-in. Every collider becomes
// a world shape: a core (a box, or a segment that may be a single point) grown by a radius, so
// boxes, spheres and capsules in any rotation share one overlap test. The distance between cores
// comes from GJK; when cores cross, the push-out is the least overlap over the candidate
// separating axes. Rays are cut against boxes, spheres and capsules directly.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal struct Contact
    {
        public Vector3 normal; // unit, from the second shape towards the first
        public float depth;    // how far the first shape must move along normal to come free
        public Vector3 point;  // on the second shape's surface
    }

    internal sealed class Shape
    {
        readonly bool isBox;
        readonly Quaternion rotation;
        readonly Vector3 half;
        readonly Vector3 a, b;
        readonly float radius;
        readonly Vector3[] verts;
        readonly Vector3[] axes;
        readonly Vector3 center;
        readonly float bound;

        Shape(bool isBox, Vector3 center, Quaternion rotation, Vector3 half, Vector3 a, Vector3 b, float radius)
        {
            this.isBox = isBox;
            this.center = center;
            this.rotation = rotation;
            this.half = half;
            this.a = a;
            this.b = b;
            this.radius = radius;
            if (isBox)
            {
                axes = new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
                verts = new Vector3[8];
                for (int i = 0; i < 8; i++)
                    verts[i] = center + axes[0] * ((i & 1) == 0 ? -half.x : half.x)
                        + axes[1] * ((i & 2) == 0 ? -half.y : half.y) + axes[2] * ((i & 4) == 0 ? -half.z : half.z);
                bound = half.magnitude;
            }
            else
            {
                Vector3 axis = b - a;
                axes = axis.sqrMagnitude > 1e-12f ? new[] { axis.normalized } : new Vector3[0];
                verts = axes.Length > 0 ? new[] { a, b } : new[] { a };
                bound = axis.magnitude * 0.5f + radius;
            }
        }

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
            => new Shape(true, center, rotation, half, center, center, 0f);

        // A capsule from a to b; a sphere when a equals b.
        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
            => new Shape(false, (a + b) * 0.5f, Quaternion.identity, Vector3.zero, a, b, radius);

        // ---- Helpers ----

        public static float Dot(Vector3 u, Vector3 v) => u.x * v.x + u.y * v.y + u.z * v.z;
        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = Dot(ab, ab);
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Dot(p - a, ab) / len);
        }

        Vector3 Support(Vector3 d)
        {
            Vector3 best = verts[0];
            float most = Dot(best, d);
            for (int i = 1; i < verts.Length; i++)
            {
                float s = Dot(verts[i], d);
                if (s > most)
                {
                    most = s;
                    best = verts[i];
                }
            }
            return best;
        }

        void Project(Vector3 n, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (var v in verts)
            {
                float s = Dot(v, n);
                min = Math.Min(min, s);
                max = Math.Max(max, s);
            }
        }

        // ---- Queries ----

        // The point of the shape nearest to p (p itself when inside).
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (isBox)
            {
                Vector3 local = Quaternion.Inverse(rotation) * (p - center);
                local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
                return center + rotation * local;
            }
            Vector3 q = OnSegment(a, b, p);
            Vector3 off = p - q;
            float m = off.magnitude;
            return m <= radius ? p : q + off * (radius / m);
        }

        // Where a ray (unit dir) starting outside the shape enters it; a ray starting inside misses.
        public bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = float.MaxValue;
            normal = Vector3.zero;
            if (isBox)
            {
                Quaternion inv = Quaternion.Inverse(rotation);
                Vector3 lo = inv * (origin - center), ld = inv * dir;
                float enter = float.MinValue, exit = float.MaxValue;
                int axis = -1;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    float o = Get(lo, i), d = Get(ld, i), h = Get(half, i);
                    if (Math.Abs(o) > h) inside = false;
                    if (Math.Abs(d) < 1e-9f)
                    {
                        if (Math.Abs(o) > h) return false;
                        continue;
                    }
                    float t1 = (-h - o) / d, t2 = (h - o) / d;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter)
                    {
                        enter = t1;
                        axis = i;
                    }
                    exit = Math.Min(exit, t2);
                }
                if (inside || axis < 0 || enter > exit || enter < 0f) return false;
                distance = enter;
                float sign = Get(ld, axis) > 0f ? -1f : 1f;
                normal = axes[axis] * sign;
                return true;
            }

            if ((origin - OnSegment(a, b, origin)).sqrMagnitude <= radius * radius) return false;
            // A capsule is the union of its end spheres and its side: the ray enters at the first of them.
            RaySphere(origin, dir, a, ref distance, ref normal);
            RaySphere(origin, dir, b, ref distance, ref normal);
            if (axes.Length > 0)
            {
                Vector3 u = axes[0], oa = origin - a;
                Vector3 po = oa - u * Dot(oa, u), pd = dir - u * Dot(dir, u);
                float qa = Dot(pd, pd), qb = Dot(po, pd), qc = Dot(po, po) - radius * radius;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / qa;
                    float along = Dot(oa + dir * t, u);
                    if (t >= 0f && t < distance && along >= 0f && along <= (b - a).magnitude)
                    {
                        distance = t;
                        normal = (po + pd * t).normalized;
                    }
                }
            }
            return distance < float.MaxValue;
        }

        void RaySphere(Vector3 origin, Vector3 dir, Vector3 c, ref float distance, ref Vector3 normal)
        {
            Vector3 oc = origin - c;
            float qb = Dot(oc, dir), qc = Dot(oc, oc) - radius * radius;
            float disc = qb * qb - qc;
            if (disc < 0f) return;
            float t = -qb - (float)Math.Sqrt(disc);
            if (t < 0f || t >= distance) return;
            distance = t;
            normal = (oc + dir * t).normalized;
        }

        // Whether p and q come within margin of each other; the contact says how to push p out of q.
        public static bool Touch(Shape p, Shape q, float margin, out Contact contact)
        {
            contact = default;
            float reach = p.bound + q.bound + margin;
            if ((p.center - q.center).sqrMagnitude > reach * reach) return false;
            float r = p.radius + q.radius;
            float d = CoreDistance(p, q, out Vector3 onP, out Vector3 onQ);
            if (d > 1e-5f)
            {
                if (d >= r + margin) return false;
                contact.normal = (onP - onQ) * (1f / d);
                contact.depth = r - d;
                contact.point = onQ + contact.normal * q.radius;
                return true;
            }

            // The cores cross: push along the axis of least overlap.
            contact.depth = float.MaxValue;
            contact.point = onP;
            foreach (var n in Axes(p, q))
            {
                p.Project(n, out float pMin, out float pMax);
                q.Project(n, out float qMin, out float qMax);
                float up = qMax - pMin + r, down = pMax - qMin + r;
                if (up < contact.depth)
                {
                    contact.depth = up;
                    contact.normal = n;
                }
                if (down < contact.depth)
                {
                    contact.depth = down;
                    contact.normal = -n;
                }
            }
            return true;
        }

        // Box faces, crossings of edges, the line between centres and the world axes: moving p
        // by its overlap along any of them frees it, the least one is the push-out.
        static IEnumerable<Vector3> Axes(Shape p, Shape q)
        {
            var list = new List<Vector3>(p.axes);
            list.AddRange(q.axes);
            foreach (var u in p.axes)
                foreach (var v in q.axes)
                    list.Add(Vector3.Cross(u, v));
            list.Add(p.center - q.center);
            list.Add(Vector3.right);
            list.Add(Vector3.up);
            list.Add(Vector3.forward);
            foreach (var n in list)
                if (n.sqrMagnitude > 1e-8f) yield return n.normalized;
        }

        // ---- GJK: distance between the cores (convex hulls of verts) ----

        struct Vert
        {
            public Vector3 w, p, q;
            public float l;
        }

        static float CoreDistance(Shape p, Shape q, out Vector3 onP, out Vector3 onQ)
        {
            var s = new Vert[4];
            var kept = new Vert[4];
            int n = 1;
            s[0] = new Vert { w = p.verts[0] - q.verts[0], p = p.verts[0], q = q.verts[0], l = 1f };
            Vector3 v = s[0].w;
            for (int iter = 0; iter < 32; iter++)
            {
                float vv = Dot(v, v);
                if (vv < 1e-12f) break;
                Vector3 sp = p.Support(-v), sq = q.Support(v);
                Vector3 w = sp - sq;
                if (vv - Dot(v, w) <= vv * 1e-5f || Array.FindIndex(s, 0, n, x => (x.w - w).sqrMagnitude < 1e-12f) >= 0) break;
                Array.Copy(s, kept, 4);
                int keptN = n;
                s[n++] = new Vert { w = w, p = sp, q = sq };
                Vector3 next = Reduce(s, ref n);
                if (n < 4 && Dot(next, next) >= vv)
                {
                    // No progress (rounding): keep the last simplex.
                    Array.Copy(kept, s, 4);
                    n = keptN;
                    break;
                }
                v = next;
                if (n == 4) break;
            }
            onP = onQ = Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                onP += s[i].p * s[i].l;
                onQ += s[i].q * s[i].l;
            }
            return n == 4 ? 0f : v.magnitude;
        }

        // Nearest point to the origin on the simplex; keeps only the vertices it lies on, with weights.
        static Vector3 Reduce(Vert[] s, ref int n)
        {
            if (n == 2)
            {
                Vector3 ab = s[1].w - s[0].w;
                float t = Mathf.Clamp01(-Dot(s[0].w, ab) / Math.Max(Dot(ab, ab), 1e-20f));
                return Keep(s, ref n, 1f - t, t, 0f);
            }
            if (n == 3) return Triangle(s, ref n);

            Vector3 best = Vector3.zero;
            Vert[] bestS = null;
            int bestN = 0;
            for (int f = 0; f < 4; f++)
            {
                int i = f == 0 ? 1 : 0, j = f <= 1 ? 2 : 1, k = f <= 2 ? 3 : 2;
                Vector3 nrm = Vector3.Cross(s[j].w - s[i].w, s[k].w - s[i].w);
                float origin = -Dot(nrm, s[i].w), other = Dot(nrm, s[f].w - s[i].w);
                if (origin * other > 0f && Math.Abs(other) > 1e-12f) continue;
                var t = new[] { s[i], s[j], s[k], default };
                int tn = 3;
                Vector3 c = Triangle(t, ref tn);
                if (bestS == null || c.sqrMagnitude < best.sqrMagnitude)
                {
                    best = c;
                    bestS = t;
                    bestN = tn;
                }
            }
            if (bestS == null)
            {
                for (int i = 0; i < 4; i++) s[i].l = 0.25f;
                return Vector3.zero;
            }
            Array.Copy(bestS, s, 4);
            n = bestN;
            return best;
        }

        // Nearest point to the origin on triangle s[0..2], by its Voronoi regions.
        static Vector3 Triangle(Vert[] s, ref int n)
        {
            Vector3 a = s[0].w, ab = s[1].w - a, ac = s[2].w - a;
            float d1 = -Dot(ab, a), d2 = -Dot(ac, a);
            if (d1 <= 0f && d2 <= 0f) return Keep(s, ref n, 1f, 0f, 0f);
            float d3 = -Dot(ab, s[1].w), d4 = -Dot(ac, s[1].w);
            if (d3 >= 0f && d4 <= d3) return Keep(s, ref n, 0f, 1f, 0f);
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float t = d1 / (d1 - d3);
                return Keep(s, ref n, 1f - t, t, 0f);
            }
            float d5 = -Dot(ab, s[2].w), d6 = -Dot(ac, s[2].w);
            if (d6 >= 0f && d5 <= d6) return Keep(s, ref n, 0f, 0f, 1f);
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float t = d2 / (d2 - d6);
                return Keep(s, ref n, 1f - t, 0f, t);
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                float t = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return Keep(s, ref n, 0f, 1f - t, t);
            }
            float sum = va + vb + vc;
            if (sum <= 1e-20f) return Keep(s, ref n, 1f, 0f, 0f);
            return Keep(s, ref n, va / sum, vb / sum, vc / sum);
        }

        static Vector3 Keep(Vert[] s, ref int n, float l0, float l1, float l2)
        {
            float[] l = { l0, l1, l2 };
            int kept = 0;
            Vector3 v = Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                if (l[i] <= 0f) continue;
                s[kept] = s[i];
                s[kept].l = l[i];
                v += s[i].w * l[i];
                kept++;
            }
            n = kept;
            return v;
        }
    }
}
