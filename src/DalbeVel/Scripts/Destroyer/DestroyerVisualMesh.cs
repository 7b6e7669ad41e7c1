/*
 * Converts chunk outlines into a renderable mesh. BuildMesh triangulates each path with
 * Triangulate, an ear-clipping routine. It first orders the vertices counterclockwise, then keeps
 * cutting off a convex corner whose triangle contains no other remaining vertex. The results are
 * joined into one mesh with a single vertex colour. Paths that give no triangle are skipped, and a
 * null mesh means none gave one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel
{
    public static class DestroyerVisualMesh
    {
        private const float Epsilon = 0.000001f;

        // Ear clipping: returns triangle indices into the polygon (three per triangle); fewer than three means no triangle.
        public static List<int> Triangulate(List<Vector2> polygon)
        {
            List<int> triangles = new List<int>();
            if (polygon == null || polygon.Count < 3)
            {
                return triangles;
            }

            List<int> remaining = new List<int>(polygon.Count);
            for (int i = 0; i < polygon.Count; i++)
            {
                remaining.Add(i);
            }

            // Clockwise input is reversed so every ear test can assume counterclockwise order, in
            // which a convex corner has a positive cross product.
            if (SignedArea(polygon) < 0f)
            {
                remaining.Reverse();
            }

            // Each successful pass removes one vertex, so n minus 3 passes are enough; the n
            // squared cap only bounds the loop.
            int guard = polygon.Count * polygon.Count;
            while (remaining.Count > 3 && guard-- > 0)
            {
                bool clipped = false;
                for (int i = 0; i < remaining.Count; i++)
                {
                    int previous = remaining[(i - 1 + remaining.Count) % remaining.Count];
                    int current = remaining[i];
                    int next = remaining[(i + 1) % remaining.Count];

                    if (!IsEar(polygon, remaining, previous, current, next))
                    {
                        continue;
                    }

                    triangles.Add(previous);
                    triangles.Add(current);
                    triangles.Add(next);
                    remaining.RemoveAt(i);
                    clipped = true;
                    break;
                }

                // No ear was found, as happens with self-intersecting or degenerate outlines, so
                // stop and keep the triangles made so far.
                if (!clipped)
                {
                    break;
                }
            }

            // The last three vertices are added only if they turn strictly left. Example: for the
            // square (0,0),(1,0),(1,1),(0,1) the area is 1, so there is no reverse. The first ear
            // is 3,0,1, which leaves 1,2,3; that passes this check, giving indices 3,0,1,1,2,3.
            if (remaining.Count == 3 &&
                Cross(polygon[remaining[1]] - polygon[remaining[0]], polygon[remaining[2]] - polygon[remaining[1]]) > Epsilon)
            {
                triangles.Add(remaining[0]);
                triangles.Add(remaining[1]);
                triangles.Add(remaining[2]);
            }

            return triangles;
        }

        // One mesh from a chunk's paths (coordinates relative to the chunk's centre), tinted by vertex colour.
        public static Mesh BuildMesh(List<Vector2[]> paths, Color color)
        {
            if (paths == null || paths.Count == 0)
            {
                return null;
            }

            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            for (int pathIndex = 0; pathIndex < paths.Count; pathIndex++)
            {
                Vector2[] path = paths[pathIndex];
                if (path == null || path.Length < 3)
                {
                    continue;
                }

                List<int> pathTriangles = Triangulate(new List<Vector2>(path));
                if (pathTriangles.Count < 3)
                {
                    continue;
                }

                // Triangulate numbers indices from 0 within one path, so they are shifted to that
                // path's block of vertices.
                int offset = vertices.Count;
                for (int i = 0; i < path.Length; i++)
                {
                    // Every point of the path becomes a vertex, even if a partial triangulation
                    // leaves some of them unused.
                    vertices.Add(new Vector3(path[i].x, path[i].y, 0f));
                }

                for (int i = 0; i < pathTriangles.Count; i++)
                {
                    triangles.Add(offset + pathTriangles[i]);
                }
            }

            if (triangles.Count < 3)
            {
                return null;
            }

            // Colour is set per vertex, all to the same value, because the mesh has no UVs to
            // sample a texture with.
            Color[] colors = new Color[vertices.Count];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }

            Mesh mesh = new Mesh { name = "DestroyerChunkMesh" };
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.colors = colors;
            mesh.RecalculateBounds();
            return mesh;
        }

        private static bool IsEar(List<Vector2> polygon, List<int> remaining, int previous, int current, int next)
        {
            Vector2 a = polygon[previous];
            Vector2 b = polygon[current];
            Vector2 c = polygon[next];

            // Reflex and collinear corners are rejected, so a collinear vertex is never clipped.
            if (Cross(b - a, c - b) <= Epsilon)
            {
                return false;
            }

            for (int i = 0; i < remaining.Count; i++)
            {
                int index = remaining[i];
                if (index == previous || index == current || index == next)
                {
                    continue;
                }

                // Any other remaining vertex inside the candidate triangle, or on its edge, blocks
                // the ear.
                if (PointInTriangle(polygon[index], a, b, c))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = Cross(b - a, p - a);
            float d2 = Cross(c - b, p - b);
            float d3 = Cross(a - c, p - c);
            // For a counterclockwise triangle, p counts as inside when it is left of or on all
            // three edges, within Epsilon.
            return d1 >= -Epsilon && d2 >= -Epsilon && d3 >= -Epsilon;
        }

        private static float SignedArea(List<Vector2> polygon)
        {
            float area = 0f;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[(i + 1) % polygon.Count];
                // Shoelace sum: positive for counterclockwise order, negative for clockwise.
                area += a.x * b.y - b.x * a.y;
            }

            return area * 0.5f;
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            // 2D cross product: positive when b turns left from a.
            return a.x * b.y - a.y * b.x;
        }
    }
}
