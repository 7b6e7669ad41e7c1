// Stand-in for the Unity engine: the 2D colliders; each gives its world shape (a circle, or closed paths) to the Physics2D queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Collider2D hands the Physics2D queries its world shape, either as a circle (GetWorldCircle
    /// answers true) or as closed paths. Points are mapped from collider space through the object's
    /// transform. The bounds property builds its box from whichever shape it gets: a circle gives a
    /// square twice the radius wide. When no path has a point, it gives a zero-size box at the
    /// object's position. Polygon paths with fewer than three points are left out of the world
    /// shape.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        static Collider2D()
        {
            Physics2D.EnsureStepping();
        }

        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }

        // The Rigidbody2D on this object or the nearest parent that has one.
        public Rigidbody2D attachedRigidbody
        {
            get { return owner != null ? owner.GetComponentInParent<Rigidbody2D>(true) : null; }
        }

        // World-space axis-aligned bounds; z is the object's depth, with no thickness.
        public Bounds bounds
        {
            get
            {
                float z = transform.position.z;
                if (GetWorldCircle(out Vector2 c, out float r))
                {
                    return new Bounds(new Vector3(c.x, c.y, z), new Vector3(2f * r, 2f * r, 0f));
                }
                List<Vector2[]> paths = GetWorldPaths();
                bool any = false;
                float minX = 0f, minY = 0f, maxX = 0f, maxY = 0f;
                foreach (Vector2[] path in paths)
                {
                    foreach (Vector2 p in path)
                    {
                        if (!any)
                        {
                            minX = maxX = p.x;
                            minY = maxY = p.y;
                            any = true;
                        }
                        else
                        {
                            minX = Math.Min(minX, p.x);
                            maxX = Math.Max(maxX, p.x);
                            minY = Math.Min(minY, p.y);
                            maxY = Math.Max(maxY, p.y);
                        }
                    }
                }
                if (!any)
                {
                    Vector3 at = transform.position;
                    return new Bounds(at, Vector3.zero);
                }
                return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, z), new Vector3(maxX - minX, maxY - minY, 0f));
            }
        }

        // A circle collider answers true with its world centre and radius; the others give closed paths.
        internal virtual bool GetWorldCircle(out Vector2 center, out float radius)
        {
            center = Vector2.zero;
            radius = 0f;
            return false;
        }

        internal virtual List<Vector2[]> GetWorldPaths()
        {
            return new List<Vector2[]>();
        }

        internal Vector2 WorldPoint(Vector2 local)
        {
            Vector3 w = transform.TransformPoint(new Vector3(local.x, local.y, 0f));
            return new Vector2(w.x, w.y);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        // Scaled by the larger of the object's x and y scale, as Unity does.
        internal override bool GetWorldCircle(out Vector2 center, out float worldRadius)
        {
            center = WorldPoint(offset);
            Vector3 s = transform.lossyScale;
            worldRadius = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            return true;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override List<Vector2[]> GetWorldPaths()
        {
            float hx = size.x * 0.5f;
            float hy = size.y * 0.5f;
            Vector2 o = offset;
            return new List<Vector2[]>
            {
                new[]
                {
                    WorldPoint(new Vector2(o.x - hx, o.y - hy)),
                    WorldPoint(new Vector2(o.x + hx, o.y - hy)),
                    WorldPoint(new Vector2(o.x + hx, o.y + hy)),
                    WorldPoint(new Vector2(o.x - hx, o.y + hy)),
                },
            };
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        private Vector2[][] paths = new Vector2[0][];

        public int pathCount
        {
            get { return paths.Length; }
            set
            {
                int count = Math.Max(0, value);
                int old = paths.Length;
                Array.Resize(ref paths, count);
                for (int i = old; i < count; i++)
                {
                    paths[i] = new Vector2[0];
                }
            }
        }

        public Vector2[] GetPath(int index)
        {
            if (index < 0 || index >= paths.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "PolygonCollider2D.GetPath: path " + index + " of " + paths.Length);
            }
            return (Vector2[])paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            if (index >= paths.Length)
            {
                pathCount = index + 1;
            }
            paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
        }

        internal override List<Vector2[]> GetWorldPaths()
        {
            List<Vector2[]> result = new List<Vector2[]>(paths.Length);
            foreach (Vector2[] path in paths)
            {
                if (path.Length < 3)
                {
                    continue;
                }
                Vector2[] world = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++)
                {
                    world[i] = WorldPoint(path[i] + offset);
                }
                result.Add(world);
            }
            return result;
        }
    }
}
