// Stand-in for the Unity engine: Physics2D queries (overlap, ray and circle casts) against the live colliders, the fixed step that moves bodies, and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        private static bool stepping;
        private static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void EnsureStepping()
        {
            if (stepping)
            {
                return;
            }
            stepping = true;
            Engine.PhysicsStep += Simulate;
            Engine.Cleared += () =>
            {
                ignoredPairs.Clear();
                touching.Clear();
            };
        }

        // ---- what the queries see: enabled colliders on active objects whose layer is in the mask ----

        private static List<Collider2D> Candidates(int layerMask)
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (Object o in Engine.FindAll(typeof(Collider2D), false))
            {
                Collider2D c = (Collider2D)o;
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        // ---- overlap ----

        public static Collider2D OverlapCircle(Vector2 point, float radius)
        {
            return OverlapCircle(point, radius, DefaultRaycastLayers);
        }

        // Of several, the one with the lowest z, as Unity picks.
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            Collider2D best = null;
            foreach (Collider2D c in Candidates(layerMask))
            {
                if (CircleOverlaps(c, point, radius) && (best == null || c.transform.position.z < best.transform.position.z))
                {
                    best = c;
                }
            }
            return best;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return OverlapCircleAll(point, radius, DefaultRaycastLayers);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                if (CircleOverlaps(c, point, radius))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results)
        {
            return OverlapCircleNonAlloc(point, radius, results, DefaultRaycastLayers);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        // ---- rays ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] hits = Cast(origin, 0f, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return Cast(origin, 0f, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            return Cast(origin, 0f, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance)
        {
            RaycastHit2D[] all = Cast(origin, 0f, direction, distance, DefaultRaycastLayers);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, radius, direction, distance, layerMask);
        }

        // A ray (radius 0) or a moving circle, against every candidate; hits sorted by distance.
        private static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            if (len < 1e-6f || float.IsNaN(len) || distance < 0f)
            {
                return hits.ToArray();
            }
            Vector2 dir = direction / len;
            foreach (Collider2D c in Candidates(layerMask))
            {
                if (CastAgainst(c, origin, radius, dir, distance, out float t, out Vector2 point, out Vector2 normal))
                {
                    hits.Add(new RaycastHit2D(c, point, normal, t));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // ---- collisions ----

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null)
            {
                throw new ArgumentNullException(collider1 == null ? nameof(collider1) : nameof(collider2));
            }
            (int, int) key = PairKey(collider1, collider2);
            if (ignore)
            {
                ignoredPairs.Add(key);
            }
            else
            {
                ignoredPairs.Remove(key);
            }
        }

        internal static bool Ignored(Collider2D a, Collider2D b)
        {
            return ignoredPairs.Contains(PairKey(a, b));
        }

        private static (int, int) PairKey(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // ---- the fixed step ----

        // Moves each body by its velocity (Rigidbody2D.Advance: gravity, stopping on solid colliders), then sends OnTriggerEnter2D
        // for each new overlap of a trigger with another collider when either has a Rigidbody2D.
        private static void Simulate()
        {
            // Each body moves only by its velocity, gravity and gravityScale. Its mass, drag and
            // angularDrag change nothing, and a body is stopped only by a solid collider with no
            // Rigidbody2D. Unity applies drag and resolves contacts between bodies.
            float dt = Time.fixedDeltaTime;
            foreach (Object o in Engine.FindAll(typeof(Rigidbody2D), false))
            {
                ((Rigidbody2D)o).Advance(dt);
            }
            UpdateTriggers();
        }

        /// <summary>
        /// Only OnTriggerEnter2D comes out of this stub's step. Unity also sends OnTriggerStay2D
        /// while a pair keeps overlapping, OnTriggerExit2D when it parts, and OnCollisionEnter2D,
        /// OnCollisionStay2D and OnCollisionExit2D for solid contacts; none of these are sent here.
        /// </summary>
        private static void UpdateTriggers()
        {
            // Every layer pair is tested here. Unity also skips pairs whose layers are set not to
            // collide in the layer collision matrix, and this stub has no way to set that matrix.
            List<Collider2D> all = Candidates(~0);
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            foreach (Collider2D a in all)
            {
                if (!a.isTrigger)
                {
                    continue;
                }
                foreach (Collider2D b in all)
                {
                    if (b == a || (b.isTrigger && b.GetInstanceID() < a.GetInstanceID()))
                    {
                        continue;
                    }
                    Rigidbody2D ra = a.attachedRigidbody;
                    Rigidbody2D rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || (ra != null && ra == rb) || ignoredPairs.Contains(PairKey(a, b)))
                    {
                        continue;
                    }
                    if (!ShapesOverlap(a, b))
                    {
                        continue;
                    }
                    (Collider2D, Collider2D) pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(pair);
                    if (!touching.Contains(pair))
                    {
                        entered.Add(pair);
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                if (a != null && b != null)
                {
                    a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
                }
                if (a != null && b != null)
                {
                    b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // ---- geometry ----

        private static bool CircleOverlaps(Collider2D c, Vector2 point, float radius)
        {
            if (c.GetWorldCircle(out Vector2 cc, out float cr))
            {
                return (point - cc).sqrMagnitude <= (cr + radius) * (cr + radius);
            }
            List<Vector2[]> paths = c.GetWorldPaths();
            return paths.Count > 0 && (Inside(paths, point) || DistanceToEdges(paths, point, out _) <= radius);
        }

        private static bool ShapesOverlap(Collider2D a, Collider2D b)
        {
            if (a.GetWorldCircle(out Vector2 ac, out float ar))
            {
                return CircleOverlaps(b, ac, ar);
            }
            if (b.GetWorldCircle(out Vector2 bc, out float br))
            {
                return CircleOverlaps(a, bc, br);
            }
            List<Vector2[]> pa = a.GetWorldPaths();
            List<Vector2[]> pb = b.GetWorldPaths();
            if (pa.Count == 0 || pb.Count == 0)
            {
                return false;
            }
            foreach (Vector2[] path in pa)
            {
                foreach (Vector2 p in path)
                {
                    if (Inside(pb, p))
                    {
                        return true;
                    }
                }
            }
            foreach (Vector2[] path in pb)
            {
                foreach (Vector2 p in path)
                {
                    if (Inside(pa, p))
                    {
                        return true;
                    }
                }
            }
            foreach (Vector2[] p1 in pa)
            {
                for (int i = 0; i < p1.Length; i++)
                {
                    Vector2 a1 = p1[i];
                    Vector2 a2 = p1[(i + 1) % p1.Length];
                    foreach (Vector2[] p2 in pb)
                    {
                        for (int j = 0; j < p2.Length; j++)
                        {
                            if (SegmentHit(a1, a2 - a1, p2[j], p2[(j + 1) % p2.Length], 1f, out _))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        // Even-odd rule over every path, so holes count as outside.
        private static bool Inside(List<Vector2[]> paths, Vector2 p)
        {
            bool inside = false;
            foreach (Vector2[] path in paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        private static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 <= 0f)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / l2);
            return a + ab * t;
        }

        private static float DistanceToEdges(List<Vector2[]> paths, Vector2 p, out Vector2 closest)
        {
            float best = float.PositiveInfinity;
            closest = p;
            foreach (Vector2[] path in paths)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    Vector2 q = ClosestOnSegment(path[i], path[(i + 1) % path.Length], p);
                    float d = (q - p).magnitude;
                    if (d < best)
                    {
                        best = d;
                        closest = q;
                    }
                }
            }
            return best;
        }

        // Ray o + d*t (t in [0, maxT]) against segment a..b: the t of the crossing.
        private static bool SegmentHit(Vector2 o, Vector2 d, Vector2 a, Vector2 b, float maxT, out float t)
        {
            t = 0f;
            Vector2 e = b - a;
            float denom = d.x * e.y - d.y * e.x;
            if (Math.Abs(denom) < 1e-12f)
            {
                return false;
            }
            Vector2 ao = a - o;
            float tt = (ao.x * e.y - ao.y * e.x) / denom;
            float u = (ao.x * d.y - ao.y * d.x) / denom;
            if (tt < 0f || tt > maxT || u < 0f || u > 1f)
            {
                return false;
            }
            t = tt;
            return true;
        }

        // Ray o + d*t against a circle: the smallest t >= 0 (the origin is outside).
        private static bool CircleHit(Vector2 o, Vector2 d, Vector2 c, float r, float maxT, out float t)
        {
            t = 0f;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float cc = m.sqrMagnitude - r * r;
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }
            float tt = -b - (float)Math.Sqrt(disc);
            if (tt < 0f || tt > maxT)
            {
                return false;
            }
            t = tt;
            return true;
        }

        // A circle of `radius` (0: a ray) moving from `origin` along unit `dir` up to `maxT`.
        // Starting inside or overlapping: a hit at distance 0 with the normal against the motion.
        private static bool CastAgainst(Collider2D c, Vector2 origin, float radius, Vector2 dir, float maxT, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            point = origin;
            normal = -dir;
            if (c.GetWorldCircle(out Vector2 cc, out float cr))
            {
                if ((origin - cc).magnitude <= cr + radius)
                {
                    if (radius > 0f)
                    {
                        Vector2 away = origin - cc;
                        point = away.sqrMagnitude > 0f ? cc + away.normalized * cr : origin;
                    }
                    return true;
                }
                if (!CircleHit(origin, dir, cc, cr + radius, maxT, out t))
                {
                    return false;
                }
                Vector2 centre = origin + dir * t;
                normal = (centre - cc).normalized;
                point = cc + normal * cr;
                return true;
            }
            List<Vector2[]> paths = c.GetWorldPaths();
            if (paths.Count == 0)
            {
                return false;
            }
            if (Inside(paths, origin) || (radius > 0f && DistanceToEdges(paths, origin, out _) <= radius))
            {
                if (radius > 0f)
                {
                    DistanceToEdges(paths, origin, out point);
                    if (Inside(paths, origin))
                    {
                        point = origin;
                    }
                }
                return true;
            }
            float best = float.PositiveInfinity;
            foreach (Vector2[] path in paths)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[(i + 1) % path.Length];
                    float tt;
                    if (radius <= 0f)
                    {
                        if (SegmentHit(origin, dir, a, b, maxT, out tt) && tt < best)
                        {
                            best = tt;
                        }
                        continue;
                    }
                    // The circle touches the edge when its centre reaches the edge grown by the radius:
                    // two parallel segments and a circle at each end.
                    Vector2 e = b - a;
                    if (e.sqrMagnitude > 0f)
                    {
                        Vector2 n = new Vector2(-e.y, e.x).normalized * radius;
                        if (SegmentHit(origin, dir, a + n, b + n, maxT, out tt) && tt < best)
                        {
                            best = tt;
                        }
                        if (SegmentHit(origin, dir, a - n, b - n, maxT, out tt) && tt < best)
                        {
                            best = tt;
                        }
                    }
                    if (CircleHit(origin, dir, a, radius, maxT, out tt) && tt < best)
                    {
                        best = tt;
                    }
                }
            }
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            t = best;
            Vector2 at = origin + dir * t;
            DistanceToEdges(paths, at, out Vector2 contact);
            point = radius > 0f ? contact : at;
            if (radius > 0f && (at - contact).sqrMagnitude > 1e-12f)
            {
                normal = (at - contact).normalized;
            }
            else
            {
                normal = EdgeNormal(paths, at, dir);
            }
            return true;
        }

        // The normal of the edge nearest `p`, facing against `dir`.
        private static Vector2 EdgeNormal(List<Vector2[]> paths, Vector2 p, Vector2 dir)
        {
            float best = float.PositiveInfinity;
            Vector2 normal = -dir;
            foreach (Vector2[] path in paths)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[(i + 1) % path.Length];
                    float d = (ClosestOnSegment(a, b, p) - p).sqrMagnitude;
                    Vector2 e = b - a;
                    if (d < best && e.sqrMagnitude > 0f)
                    {
                        best = d;
                        Vector2 n = new Vector2(-e.y, e.x).normalized;
                        normal = Vector2.Dot(n, dir) > 0f ? -n : n;
                    }
                }
            }
            return normal;
        }
    }

    /// <summary>
    /// Carries only the collider, point, normal and distance, plus the transform and rigidbody
    /// taken from the collider. Unity's RaycastHit2D also has fraction and centroid, which this
    /// stub lacks.
    /// </summary>
    public struct RaycastHit2D
    {
        private readonly Collider2D hitCollider;
        private readonly Vector2 hitPoint;
        private readonly Vector2 hitNormal;
        private readonly float hitDistance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            hitCollider = collider;
            hitPoint = point;
            hitNormal = normal;
            hitDistance = distance;
        }

        public Collider2D collider
        {
            get { return hitCollider; }
        }

        public Vector2 point
        {
            get { return hitPoint; }
        }

        public Vector2 normal
        {
            get { return hitNormal; }
        }

        public float distance
        {
            get { return hitDistance; }
        }

        public Transform transform
        {
            get { return hitCollider != null ? hitCollider.transform : null; }
        }

        public Rigidbody2D rigidbody
        {
            get { return hitCollider != null ? hitCollider.attachedRigidbody : null; }
        }

        // As Unity: a hit is true when it hit a collider.
        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.hitCollider != null;
        }
    }
}
