// A plain stand-in for Unity's engine: colliders, rigidbodies, raycasts and triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This stub never fills it, so it stays zero, whereas Unity sets it for hits on mesh
        /// colliders.
        /// </summary>
        public Vector2 textureCoord;
        public int triangleIndex;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform
        {
            get { var rb = rigidbody; return rb != null ? rb.transform : collider != null ? collider.transform : null; }
        }
    }

    public class Collision
    {
        public GameObject gameObject;
        public Vector3 impulse;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public virtual Bounds bounds
        {
            get
            {
                if (!GetCapsule(out var a, out var b, out var r)) return new Bounds(transform.position, Vector3.zero);
                var e = new Vector3(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y), Mathf.Abs(b.z - a.z)) + new Vector3(r, r, r) * 2f;
                return new Bounds((a + b) * 0.5f, e);
            }
        }

        // The capsule (segment a-b grown by r) in world space, for capsule-shaped colliders.
        internal virtual bool GetCapsule(out Vector3 a, out Vector3 b, out float r) { a = b = Vector3.zero; r = 0; return false; }

        // Whether a trigger holds the point: only box colliders are triggers.
        internal virtual bool Contains(Vector3 p) { return false; }

        // A sphere of radius r (0 for a ray) moved from o along the unit direction d; fills distance, point, normal.
        // No hit when the sphere starts inside the shape, as in Unity.
        internal virtual bool Cast(Vector3 o, Vector3 d, float r, ref RaycastHit hit)
        {
            if (!GetCapsule(out var a, out var b, out var cr) || !Physics.RayCapsule(o, d, a, b, cr + r, out float t, out Vector3 n)) return false;
            hit.distance = t; hit.normal = n; hit.point = o + d * t - n * r;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => Physics.WorldBounds(transform, new Bounds(center, size));

        internal override bool Contains(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p) - center;
            return Mathf.Abs(l.x) <= Mathf.Abs(size.x) * 0.5f && Mathf.Abs(l.y) <= Mathf.Abs(size.y) * 0.5f && Mathf.Abs(l.z) <= Mathf.Abs(size.z) * 0.5f;
        }

        // Slab test in the box's local space (the ray parameter is the same there); a sphere cast grows the box by r.
        internal override bool Cast(Vector3 o, Vector3 d, float r, ref RaycastHit hit)
        {
            var s = transform.lossyScale;
            Vector3 lo = transform.InverseTransformPoint(o) - center, lp = transform.InverseTransformPoint(o + d) - center;
            float[] po = { lo.x, lo.y, lo.z }, dir = { lp.x - lo.x, lp.y - lo.y, lp.z - lo.z };
            float[] h = { Mathf.Abs(size.x) * 0.5f + r / Mathf.Abs(s.x), Mathf.Abs(size.y) * 0.5f + r / Mathf.Abs(s.y), Mathf.Abs(size.z) * 0.5f + r / Mathf.Abs(s.z) };
            if (Mathf.Abs(po[0]) <= h[0] && Mathf.Abs(po[1]) <= h[1] && Mathf.Abs(po[2]) <= h[2]) return false;
            float tIn = 0f, tOut = float.PositiveInfinity; int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0f) { if (Mathf.Abs(po[i]) > h[i]) return false; continue; }
                float t1 = (-h[i] - po[i]) / dir[i], t2 = (h[i] - po[i]) / dir[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tIn || axis < 0 && t1 >= tIn) { tIn = t1; axis = i; }
                if (t2 < tOut) tOut = t2;
                if (tIn > tOut) return false;
            }
            if (axis < 0) return false;
            // The face normal in world space: the cross product of the face's two edge directions, turned against the ray.
            Vector3 u = transform.TransformVector(axis == 0 ? Vector3.up : axis == 1 ? Vector3.forward : Vector3.right);
            Vector3 v = transform.TransformVector(axis == 0 ? Vector3.forward : axis == 1 ? Vector3.right : Vector3.up);
            Vector3 n = Vector3.Cross(u, v).normalized;
            if (Vector3.Dot(n, d) > 0) n = -n;
            hit.distance = tIn; hit.normal = n; hit.point = o + d * tIn - n * r;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;

        internal override bool GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            float sx = Mathf.Abs(s.x), sy = Mathf.Abs(s.y), sz = Mathf.Abs(s.z);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? sx : direction == 2 ? sz : sy;
            r = radius * (direction == 0 ? Mathf.Max(sy, sz) : direction == 2 ? Mathf.Max(sx, sy) : Mathf.Max(sx, sz));
            float half = Mathf.Max(0f, height * along * 0.5f - r);
            Vector3 c = transform.TransformPoint(center), w = transform.rotation * axis;
            a = c - w * half; b = c + w * half;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        public override Bounds bounds => sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : Physics.WorldBounds(transform, sharedMesh.bounds);

        // Both faces of every triangle. A ray is tested in the mesh's local space (the ray parameter is the same there);
        // a sphere cast in world space takes the first touch of a face or of an edge.
        internal override bool Cast(Vector3 o, Vector3 d, float r, ref RaycastHit hit)
        {
            // Unity's queries skip back faces by default, so this stub reports hits that Unity
            // would not.
            if (sharedMesh == null || !Physics.RayBox(o, d, bounds, r)) return false;
            int[] tris = sharedMesh.triangles;
            Vector3[] v = sharedMesh.vertices, w = v;
            Vector3 ro = o, rd = d;
            if (r > 0f)
            {
                var m = transform.localToWorldMatrix;
                w = new Vector3[v.Length];
                for (int i = 0; i < v.Length; i++) w[i] = m.MultiplyPoint3x4(v[i]);
            }
            else { ro = transform.InverseTransformPoint(o); rd = transform.InverseTransformPoint(o + d) - ro; }
            float best = float.PositiveInfinity; int bi = -1; Vector3 bn = Vector3.zero, bp = Vector3.zero;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = w[tris[i]], b = w[tris[i + 1]], c = w[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                if (n.sqrMagnitude < 1e-20f) continue;
                n = n.normalized;
                float h = Vector3.Dot(ro - a, n);
                if (h < 0) { n = -n; h = -h; }
                float dn = Vector3.Dot(rd, n);
                if (r <= 0f)
                {
                    if (dn >= 0f) continue;
                    float t = h / -dn;
                    if (t >= best || !Physics.InTriangle(ro + rd * t, a, b, c)) continue;
                    best = t; bi = i; bp = ro + rd * t;
                    continue;
                }
                if (h < r && Physics.InTriangle(ro - n * h, a, b, c)) continue;   // overlapping at the start: ignored, as Unity does
                if (h >= r && dn < 0f)
                {
                    float t = (h - r) / -dn;
                    Vector3 p = ro + rd * t - n * r;
                    if (t < best && Physics.InTriangle(p, a, b, c)) { best = t; bi = i; bn = n; bp = p; continue; }
                }
                for (int e = 0; e < 3; e++)
                {
                    Vector3 p0 = e == 0 ? a : e == 1 ? b : c, p1 = e == 0 ? b : e == 1 ? c : a;
                    if (Physics.RayCapsule(ro, rd, p0, p1, r, out float t, out Vector3 en) && t < best) { best = t; bi = i; bn = en; bp = ro + rd * t - en * r; }
                }
            }
            if (bi < 0) return false;
            if (r <= 0f)
            {
                Vector3 ta = w[tris[bi]], tb = w[tris[bi + 1]], tc = w[tris[bi + 2]];
                bp = o + d * best;
                bn = Vector3.Cross(transform.TransformPoint(tb) - transform.TransformPoint(ta), transform.TransformPoint(tc) - transform.TransformPoint(ta)).normalized;
                if (Vector3.Dot(bn, d) > 0f) bn = -bn;
            }
            hit.distance = best; hit.normal = bn; hit.point = bp; hit.triangleIndex = bi / 3;
            return true;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        /// <summary>
        /// stepOffset is stored but Move never uses it to climb steps, and there is no slope limit,
        /// unlike Unity's controller.
        /// </summary>
        public float height = 2f, radius = 0.5f, stepOffset = 0.3f;
        public bool isGrounded => (collisionFlags & CollisionFlags.Below) != 0;
        public CollisionFlags collisionFlags { get; private set; }

        // The capsule stands along world Y; lossyScale.x scales the radius, lossyScale.y the height.
        internal override bool GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            r = radius * Mathf.Abs(s.x);
            float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            a = c - Vector3.up * half; b = c + Vector3.up * half;
            return true;
        }

        // Moves until the capsule meets a solid of the world's layers (Default, Static, Dynamic; not other characters),
        // then slides along it with what is left, in a few passes; then reports the triggers it came into.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            collisionFlags = CollisionFlags.None;
            for (int pass = 0; pass < 3 && motion.sqrMagnitude > 0f; pass++)
            {
                if (!Physics.CapsuleCast(this, motion, out RaycastHit hit))
                {
                    transform.position += motion;
                    break;
                }
                float len = motion.magnitude, moved = Mathf.Max(0f, hit.distance - Physics.Skin);
                Vector3 dir = motion / len;
                transform.position += dir * moved;
                collisionFlags |= hit.normal.y > 0.5f ? CollisionFlags.Below : hit.normal.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                motion = dir * (len - moved);
                motion -= hit.normal * Mathf.Min(0f, Vector3.Dot(motion, hit.normal));
            }
            Vector3 c = transform.TransformPoint(center), up = Vector3.up * (height * Mathf.Abs(transform.lossyScale.y) * 0.5f);
            Physics.UpdateTriggers(this, this, new[] { c, c - up, c + up });
            return collisionFlags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic, detectCollisions = true;
        internal Vector3 force;
        internal Collider contact;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 f) { force += f; }

        // Linear part only: no torque.
        public void AddForceAtPosition(Vector3 f, Vector3 position) => AddForce(f);
    }

    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal const float Skin = 0.01f;
        // The layers a character controller collides with: floors, walls, doors and lifts.
        static readonly int WorldLayers = LayerMask.GetMask("Default", "Static", "Dynamic");

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastAll(ray, 0f, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var all = new List<RaycastHit>();
            // With a radius above zero, a collider the sphere already overlaps at the start gives
            // no hit here, whereas Unity's SphereCastAll returns it with distance zero.
            Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, null, all, out _);
            return all.ToArray();
        }

        // Every enabled collider of a live, active object in the mask (triggers unless ignored), nearest hit first in `hit`.
        static bool Cast(Vector3 o, Vector3 dir, float r, float max, int mask, QueryTriggerInteraction q, Func<Collider, bool> skip, List<RaycastHit> all, out RaycastHit hit)
        {
            hit = default; hit.triangleIndex = -1;
            float len = dir.magnitude;
            if (len == 0f || max < 0f) return false;
            Vector3 d = dir / len;
            bool any = false;
            foreach (var c in Live<Collider>())
            {
                if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && q == QueryTriggerInteraction.Ignore || skip != null && skip(c)) continue;
                var h = new RaycastHit { triangleIndex = -1 };
                if (!c.Cast(o, d, Mathf.Max(0f, r), ref h) || h.distance > max) continue;
                h.collider = c;
                all?.Add(h);
                if (!any || h.distance < hit.distance) { hit = h; any = true; }
            }
            return any;
        }

        // The controller's capsule swept along the motion as spheres spaced at most a radius apart, each a skin smaller
        // than the capsule so that a surface it rests on is no hit: the nearest surface of the world's layers met.
        internal static bool CapsuleCast(CharacterController controller, Vector3 motion, out RaycastHit hit)
        {
            hit = default;
            controller.GetCapsule(out var a, out var b, out var r);
            int spheres = (int)Math.Ceiling((b - a).magnitude / r);
            bool any = false;
            for (int i = 0; i <= spheres; i++)
            {
                Vector3 o = spheres == 0 ? a : Vector3.Lerp(a, b, (float)i / spheres);
                if (Cast(o, motion, r - Skin, motion.magnitude + Skin, WorldLayers, QueryTriggerInteraction.Ignore, c => c is CharacterController, null, out var h)
                    && (!any || h.distance < hit.distance)) { hit = h; any = true; }
            }
            return any;
        }

        public static void Simulate(float step)
        {
            if (step <= 0f) return;
            var moved = new List<(Rigidbody body, Vector3 pos, Quaternion rot)>();
            var messages = new List<(GameObject to, Collision c)>();
            foreach (var b in Live<Rigidbody>())
            {
                // Kinematic bodies are skipped before they join moved, so they get no trigger
                // checks below, whereas in Unity a kinematic body still enters triggers.
                if (b.isKinematic) { b.force = Vector3.zero; continue; }
                b.velocity += b.force / b.mass * step;
                b.force = Vector3.zero;
                if (b.useGravity) b.velocity += gravity * step;
                b.velocity *= 1f / (1f + b.drag * step);
                b.angularVelocity *= 1f / (1f + b.angularDrag * step);
                Vector3 pos = b.transform.position, motion = b.velocity * step;
                float len = motion.magnitude, reach = 0f;
                // The ray leaves the pivot; the body stops when the side of its own collider that leads reaches a surface.
                var own = b.GetComponent<Collider>();
                if (own != null && len > 0f)
                {
                    Vector3 dir = motion / len, e = own.bounds.extents;
                    reach = Mathf.Max(0f, Vector3.Dot(own.bounds.center - pos, dir) + e.x * Mathf.Abs(dir.x) + e.y * Mathf.Abs(dir.y) + e.z * Mathf.Abs(dir.z));
                }
                if (len > 0f && b.detectCollisions &&
                    Cast(pos, motion, 0f, len + reach + Skin, AllLayers, QueryTriggerInteraction.Ignore, c => Related(c.transform, b.transform), null, out var hit))
                {
                    pos += motion / len * Mathf.Max(0f, hit.distance - reach - Skin);
                    if (hit.collider != b.contact)
                    {
                        // impulse here is the body's momentum just before it stops, with opposite
                        // signs for the two sides, not the contact impulse that Unity's solver
                        // reports.
                        messages.Add((b.gameObject, new Collision { gameObject = hit.collider.gameObject, impulse = b.velocity * b.mass }));
                        messages.Add((hit.collider.gameObject, new Collision { gameObject = b.gameObject, impulse = -b.velocity * b.mass }));
                    }
                    b.contact = hit.collider;
                    // On a hit the body loses all velocity and spin, with no bounce, sliding or
                    // contact-driven rotation such as Unity's solver would give.
                    b.velocity = Vector3.zero;
                    b.angularVelocity = Vector3.zero;
                }
                else { pos += motion; b.contact = null; }
                Quaternion rot = b.transform.rotation;
                float w = b.angularVelocity.magnitude;
                if (w > 0f) rot = Quaternion.AngleAxis(w * step * Mathf.Rad2Deg, b.angularVelocity / w) * rot;
                moved.Add((b, pos, rot));
            }
            // World poses are all taken before any is set, so bodies inside bodies (ragdolls) move once.
            foreach (var m in moved) { m.body.transform.position = m.pos; m.body.transform.rotation = m.rot; }
            foreach (var m in messages) m.to.SendMessage("OnCollisionEnter", m.c, SendMessageOptions.DontRequireReceiver);
            foreach (var m in moved)
            {
                if (m.body == null) continue;
                var col = m.body.GetComponent<Collider>();
                if (col != null) UpdateTriggers(m.body, col, new[] { m.body.transform.position, col.bounds.center });
            }
            var dead = new List<Component>();
            foreach (var k in inside.Keys) if (k == null) dead.Add(k);
            foreach (var k in dead) inside.Remove(k);
        }

        static List<T> Live<T>() where T : class { return new List<T>(Object.FindObjectsOfType<T>()); }

        static bool Related(Transform c, Transform b)
        {
            for (var t = c; t != null; t = t.parent) if (t == b) return true;
            for (var t = b.parent; t != null; t = t.parent) if (t == c) return c.GetComponent<Rigidbody>() != null;
            return false;
        }

        static readonly Dictionary<Component, HashSet<Collider>> inside = new Dictionary<Component, HashSet<Collider>>();

        // The triggers that hold any of the probe points; OnTriggerEnter goes to both sides for each newly entered one.
        internal static void UpdateTriggers(Component mover, Collider moverCollider, Vector3[] probes)
        {
            // Only entries are reported, so unlike Unity nothing sends OnTriggerStay or
            // OnTriggerExit while a collider stays in or leaves a trigger.
            inside.TryGetValue(mover, out var was);
            var now = new HashSet<Collider>();
            foreach (var t in Live<Collider>())
            {
                if (!t.enabled || !t.isTrigger || t.gameObject == mover.gameObject) continue;
                foreach (var p in probes) if (t.Contains(p)) { now.Add(t); break; }
            }
            inside[mover] = now;
            foreach (var t in now)
            {
                if (was != null && was.Contains(t)) continue;
                t.gameObject.SendMessage("OnTriggerEnter", moverCollider, SendMessageOptions.DontRequireReceiver);
                if (mover != null && t != null) mover.gameObject.SendMessage("OnTriggerEnter", t, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Whether the ray (unit d) meets the box grown by r at all, ahead of its origin.
        internal static bool RayBox(Vector3 o, Vector3 d, Bounds b, float r)
        {
            Vector3 mn = b.min, mx = b.max;
            float[] po = { o.x, o.y, o.z }, pd = { d.x, d.y, d.z }, lo = { mn.x - r, mn.y - r, mn.z - r }, hi = { mx.x + r, mx.y + r, mx.z + r };
            float tIn = 0f, tOut = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (pd[i] == 0f) { if (po[i] < lo[i] || po[i] > hi[i]) return false; continue; }
                float t1 = (lo[i] - po[i]) / pd[i], t2 = (hi[i] - po[i]) / pd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tIn = Mathf.Max(tIn, t1); tOut = Mathf.Min(tOut, t2);
                if (tIn > tOut) return false;
            }
            return true;
        }

        // The world box around a local box's eight corners.
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            var b = new Bounds(t.TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(local.min + Vector3.Scale(local.size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1))));
            return b;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l == 0f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        // Weights of b (u) and c (v) for the point p projected onto the triangle's plane.
        internal static void Barycentric(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out float u, out float v)
        {
            Vector3 e0 = b - a, e1 = c - a, e2 = p - a;
            float d00 = Vector3.Dot(e0, e0), d01 = Vector3.Dot(e0, e1), d11 = Vector3.Dot(e1, e1), d20 = Vector3.Dot(e2, e0), d21 = Vector3.Dot(e2, e1);
            float den = d00 * d11 - d01 * d01;
            if (den == 0f) { u = v = -1f; return; }
            u = (d11 * d20 - d01 * d21) / den; v = (d00 * d21 - d01 * d20) / den;
        }

        internal static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Barycentric(p, a, b, c, out float u, out float v);
            const float e = -1e-5f;
            return u >= e && v >= e && u + v <= 1f - e;
        }

        // A ray (unit d) against the capsule a-b of radius r: the entry distance, false if none or starting inside.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float A = baba - bard * bard;
            if (A > 1e-9f * baba)
            {
                float B = baba * Vector3.Dot(d, oa) - baoa * bard, C = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba, h = B * B - A * C;
                if (h >= 0f)
                {
                    float tc = (-B - Mathf.Sqrt(h)) / A, y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) best = tc;
                }
            }
            best = Mathf.Min(best, Mathf.Min(RaySphere(o, d, a, r), RaySphere(o, d, b, r)));
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 p = o + d * t;
            n = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }

        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(d, oc), h = b * b - (Vector3.Dot(oc, oc) - r * r);
            if (h < 0f) return float.PositiveInfinity;
            float t = -b - Mathf.Sqrt(h);
            return t >= 0f ? t : float.PositiveInfinity;
        }
    }
}
