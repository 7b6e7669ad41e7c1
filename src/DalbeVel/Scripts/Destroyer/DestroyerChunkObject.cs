/*
 * Turns one map object into breakable chunks and back again. Chunks are added to the public Chunks
 * list from outside, and ActivateChunkedVisual must run after that. It hides the original
 * collider, renderer, SFPolygon and SpriteMask, and gives each listed chunk a mask that reveals
 * its part of a single sprite copy. BreakAround removes chunks near a hit; each broken chunk takes
 * its mask with it and leaves debris, while protected chunks only flash. RestoreAndDestroyChunks
 * puts the original components back in their saved states and destroys the chunks, the copy and
 * this component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel
{
    public class DestroyerChunkObject : MonoBehaviour
    {
        private SpriteRenderer originalRenderer;
        private SFPolygon originalPolygon;
        private SpriteMask originalMask;

        /// <summary>
        /// These enabled states are saved on activation so RestoreAndDestroyChunks can put back
        /// exactly what was there, including parts that were already off.
        /// </summary>
        private bool colliderWasEnabled;
        private bool rendererWasEnabled;
        private bool polygonWasEnabled;
        private bool maskWasEnabled;
        /// <summary>
        /// Set once the original has been hidden. It blocks a second activation and tells restore
        /// whether the saved states are valid.
        /// </summary>
        private bool chunkedVisualActive;

        private GameObject visualObject;

        public int ObjectID { get; private set; }

        public Collider2D OriginalCollider { get; private set; }

        public List<DestroyerChunk> Chunks { get; } = new List<DestroyerChunk>();

        public void Initialize(int objectID, Collider2D collider, SpriteRenderer renderer, SFPolygon polygon, SpriteMask mask)
        {
            this.ObjectID = objectID;
            this.OriginalCollider = collider;
            this.originalRenderer = renderer;
            this.originalPolygon = polygon;
            this.originalMask = mask;
        }

        // Hides the original object (renderer, collider, shadow, mask) and shows its chunks instead:
        // one copy of the original sprite, visible only inside the masks of the chunks still standing.
        public void ActivateChunkedVisual(Map map)
        {
            // A second run would save the already-disabled states as false and add a second copy
            // and a second set of masks.
            if (this.chunkedVisualActive)
            {
                return;
            }

            this.chunkedVisualActive = true;

            if (this.OriginalCollider != null)
            {
                this.colliderWasEnabled = this.OriginalCollider.enabled;
                this.OriginalCollider.enabled = false;
            }

            if (this.originalRenderer != null)
            {
                this.rendererWasEnabled = this.originalRenderer.enabled;
                this.originalRenderer.enabled = false;
            }

            if (this.originalPolygon != null)
            {
                this.polygonWasEnabled = this.originalPolygon.enabled;
                this.originalPolygon.enabled = false;
            }

            if (this.originalMask != null)
            {
                this.maskWasEnabled = this.originalMask.enabled;
                this.originalMask.enabled = false;
            }

            // Without a renderer there is no sprite to copy, but the masks below are still
            // created.
            if (this.originalRenderer != null)
            {
                this.visualObject = new GameObject(string.Format("DestroyerVisual_{0}", this.ObjectID));
                this.visualObject.layer = this.originalRenderer.gameObject.layer;
                // Parenting to the renderer with an identity local transform puts the copy exactly
                // over the hidden original and makes it follow the original.
                this.visualObject.transform.SetParent(this.originalRenderer.transform, false);
                this.visualObject.transform.localPosition = Vector3.zero;
                this.visualObject.transform.localRotation = Quaternion.identity;
                this.visualObject.transform.localScale = Vector3.one;

                SpriteRenderer visual = this.visualObject.AddComponent<SpriteRenderer>();
                visual.sprite = this.originalRenderer.sprite;
                visual.color = this.originalRenderer.color;
                visual.sharedMaterial = this.originalRenderer.sharedMaterial;
                visual.drawMode = this.originalRenderer.drawMode;
                visual.size = this.originalRenderer.size;
                visual.flipX = this.originalRenderer.flipX;
                visual.flipY = this.originalRenderer.flipY;
                visual.sortingLayerName = this.originalRenderer.sortingLayerName;
                visual.sortingOrder = this.originalRenderer.sortingOrder;
                // The copy is drawn only under chunk masks, so a chunk's area vanishes once its
                // mask is destroyed along with it.
                visual.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            }

            // Masks are made only for chunks already in the list; chunks added later get none.
            for (int i = 0; i < this.Chunks.Count; i++)
            {
                DestroyerChunk chunk = this.Chunks[i];
                if (chunk != null)
                {
                    this.AddChunkMask(chunk);
                }
            }
        }

        // Removes up to breakCount unprotected chunks near the hit, nearest first; protected chunks in the way flash.
        public void BreakAround(Vector2 hitPoint, float radius, int seed, int breakCount)
        {
            if (breakCount <= 0)
            {
                return;
            }

            // A separate list is needed because BreakChunk removes items from Chunks while this
            // loop runs.
            List<DestroyerChunk> nearby = new List<DestroyerChunk>();
            for (int i = 0; i < this.Chunks.Count; i++)
            {
                DestroyerChunk chunk = this.Chunks[i];
                // Selection uses the distance to the chunk's cell, which is 0 when the hit lies
                // inside it. Example: for a cell 2 wide centred 2 units from the hit along x,
                // DistanceTo is 1, so radius 1 includes it.
                if (chunk != null && chunk.DistanceTo(hitPoint) <= radius)
                {
                    nearby.Add(chunk);
                }
            }

            nearby.Sort((a, b) =>
            {
                int comparison = (a.Center - hitPoint).sqrMagnitude.CompareTo((b.Center - hitPoint).sqrMagnitude);
                // Nearest centre comes first, and ChunkIndex breaks ties so equal distances always
                // sort in the same order.
                return comparison != 0 ? comparison : a.ChunkIndex.CompareTo(b.ChunkIndex);
            });

            int broken = 0;
            int flashed = 0;
            // Only unprotected chunks count toward breakCount, and flashes are capped at the same
            // number. Example: with breakCount 2 and nearby order protected, A, protected, B, C,
            // both protected chunks flash, A and B break, and C stays.
            for (int i = 0; i < nearby.Count && broken < breakCount; i++)
            {
                DestroyerChunk chunk = nearby[i];
                if (chunk.IsProtected)
                {
                    if (flashed < breakCount)
                    {
                        this.SpawnProtectedFlash(chunk, seed);
                        flashed++;
                    }

                    continue;
                }

                this.BreakChunk(chunk, hitPoint, seed);
                broken++;
            }
        }

        // Puts the original object back as it was and removes every chunk.
        public void RestoreAndDestroyChunks()
        {
            for (int i = 0; i < this.Chunks.Count; i++)
            {
                if (this.Chunks[i] != null)
                {
                    // Each chunk's mask is its child, so destroying the chunk object removes the
                    // mask too.
                    UnityEngine.Object.Destroy(this.Chunks[i].gameObject);
                }
            }

            this.Chunks.Clear();

            if (this.visualObject != null)
            {
                UnityEngine.Object.Destroy(this.visualObject);
                this.visualObject = null;
            }

            if (this.chunkedVisualActive)
            {
                if (this.OriginalCollider != null)
                {
                    this.OriginalCollider.enabled = this.colliderWasEnabled;
                }

                if (this.originalRenderer != null)
                {
                    this.originalRenderer.enabled = this.rendererWasEnabled;
                }

                if (this.originalPolygon != null)
                {
                    this.originalPolygon.enabled = this.polygonWasEnabled;
                }

                if (this.originalMask != null)
                {
                    this.originalMask.enabled = this.maskWasEnabled;
                }

                this.chunkedVisualActive = false;
            }

            // The component removes itself, so a later activation needs a new
            // DestroyerChunkObject.
            UnityEngine.Object.Destroy(this);
        }

        private void AddChunkMask(DestroyerChunk chunk)
        {
            Texture2D texture;
            int filledPixels;
            Sprite maskSprite = DestroyerChunkManager.CreateChunkMaskSprite(
                chunk,
                string.Format("DestroyerChunkMask_{0}_{1}", this.ObjectID, chunk.ChunkIndex),
                out texture,
                out filledPixels);
            // A null sprite means this chunk gets no mask, so its part of the copy stays hidden.
            if (maskSprite == null)
            {
                return;
            }

            GameObject maskObject = new GameObject("DestroyerChunkMask");
            maskObject.transform.SetParent(chunk.transform, false);
            maskObject.transform.localPosition = Vector3.zero;
            maskObject.transform.localRotation = Quaternion.identity;
            maskObject.transform.localScale = DestroyerChunkManager.GetChunkSpriteScale(chunk, maskSprite);

            SpriteMask spriteMask = maskObject.AddComponent<SpriteMask>();
            spriteMask.sprite = maskSprite;

            // The generated sprite and its texture go to a cleanup component on the mask object,
            // and that object is destroyed along with the chunk.
            maskObject.AddComponent<DestroyerGeneratedSpriteCleanup>().Initialize(maskSprite, texture);
        }

        private void BreakChunk(DestroyerChunk chunk, Vector2 hitPoint, int seed)
        {
            // The chunk is removed from Chunks first so later passes and RestoreAndDestroyChunks
            // no longer see it.
            this.Chunks.Remove(chunk);

            if (chunk.Collider != null)
            {
                // The collider is disabled at once because Destroy only takes effect at the end of
                // the frame; until then the collider would still be active.
                chunk.Collider.enabled = false;
            }

            this.SpawnDebris(chunk, hitPoint, seed);
            UnityEngine.Object.Destroy(chunk.gameObject);
        }

        private void SpawnDebris(DestroyerChunk chunk, Vector2 hitPoint, int seed)
        {
            // Debris takes the original's tint, or white when there is no renderer.
            Color color = this.originalRenderer != null ? this.originalRenderer.color : Color.white;
            Mesh mesh = DestroyerVisualMesh.BuildMesh(chunk.LocalPaths, color);
            // With no mesh the chunk still disappears, just without debris.
            if (mesh == null)
            {
                return;
            }

            GameObject debrisObject = new GameObject(string.Format("DestroyerDebris_{0}_{1}", this.ObjectID, chunk.ChunkIndex));
            // Debris is placed at the chunk's centre because LocalPaths, and so the mesh vertices,
            // are relative to it.
            debrisObject.transform.position = new Vector3(chunk.Center.x, chunk.Center.y, this.GetVisualZ());

            MeshFilter filter = debrisObject.AddComponent<MeshFilter>();
            filter.mesh = mesh;

            // Each debris piece gets its own material, which is passed to DestroyerDebris along
            // with the mesh.
            Material material = new Material(Shader.Find("Sprites/Default"));
            MeshRenderer meshRenderer = debrisObject.AddComponent<MeshRenderer>();
            meshRenderer.material = material;
            if (this.originalRenderer != null)
            {
                meshRenderer.sortingLayerName = this.originalRenderer.sortingLayerName;
                // Sorting one above the original makes debris draw over the remaining chunks.
                meshRenderer.sortingOrder = this.originalRenderer.sortingOrder + 1;
            }

            debrisObject.AddComponent<DestroyerDebris>().Initialize(hitPoint, seed, chunk.ChunkIndex, mesh, material);
        }

        private void SpawnProtectedFlash(DestroyerChunk chunk, int seed)
        {
            Texture2D texture;
            int filledPixels;
            Sprite sprite = DestroyerChunkManager.CreateChunkMaskSprite(
                chunk,
                string.Format("DestroyerProtectedFlash_{0}_{1}", this.ObjectID, chunk.ChunkIndex),
                out texture,
                out filledPixels);
            if (sprite == null)
            {
                return;
            }

            GameObject flashObject = new GameObject("DestroyerProtectedFlash");
            flashObject.transform.position = new Vector3(chunk.Center.x, chunk.Center.y, this.GetVisualZ());
            flashObject.transform.localScale = DestroyerChunkManager.GetChunkSpriteScale(chunk, sprite);

            SpriteRenderer flashRenderer = flashObject.AddComponent<SpriteRenderer>();
            flashRenderer.sprite = sprite;
            if (this.originalRenderer != null)
            {
                flashRenderer.sortingLayerName = this.originalRenderer.sortingLayerName;
                // Sorting two above the original puts the flash above debris, which sits at one
                // above.
                flashRenderer.sortingOrder = this.originalRenderer.sortingOrder + 2;
            }

            // Adding ChunkIndex gives each flashed chunk its own seed value for the same hit.
            flashObject.AddComponent<DestroyerProtectedFlash>().Initialize(flashRenderer, sprite, texture, seed + chunk.ChunkIndex);
        }

        private float GetVisualZ()
        {
            // Falls back to this object's depth when there is no renderer.
            return this.originalRenderer != null ? this.originalRenderer.transform.position.z : this.transform.position.z;
        }
    }
}
