using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel
{
    public class DestroyerChunk : MonoBehaviour
    {
        private Vector2 halfExtents;

        public DestroyerChunkObject Owner { get; private set; }

        public int ChunkIndex { get; private set; }

        public Collider2D Collider { get; private set; }

        // World position of the chunk's centre; LocalPaths are relative to it.
        public Vector2 Center { get; private set; }

        // Full width and height of the chunk's cell (Initialize receives half extents).
        public Vector2 Size => this.halfExtents * 2f;

        public bool IsProtected { get; private set; }

        public List<Vector2[]> LocalPaths { get; private set; }

        public void Initialize(
            DestroyerChunkObject owner,
            int chunkIndex,
            Collider2D collider,
            Vector2 center,
            Vector2 halfExtents,
            List<Vector2[]> localPaths)
        {
            this.Owner = owner;
            this.ChunkIndex = chunkIndex;
            this.Collider = collider;
            this.Center = center;
            this.halfExtents = new Vector2(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y));
            this.LocalPaths = localPaths ?? new List<Vector2[]>();
        }

        public void SetProtected(bool value)
        {
            this.IsProtected = value;
        }

        // Shortest distance from a world point to this chunk's cell (0 inside it).
        public float DistanceTo(Vector2 point)
        {
            float dx = Mathf.Max(Mathf.Abs(point.x - this.Center.x) - this.halfExtents.x, 0f);
            float dy = Mathf.Max(Mathf.Abs(point.y - this.Center.y) - this.halfExtents.y, 0f);
            return Mathf.Sqrt(dx * dx + dy * dy);
        }
    }
}
