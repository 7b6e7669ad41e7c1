/*
 * Three MonoBehaviours that own graphics assets made at runtime and free them when their
 * GameObject is destroyed: a plain holder for a sprite and texture, a short flash that fades its
 * SpriteRenderer, and a debris piece that flies, falls, spins and fades. Initialize should be
 * called right after the component is added, since Update relies on the values it sets. Seeded
 * values come from DestroyerChunkManager.Hash01 used as a Lerp factor, so the same seed and chunk
 * index give the same color, direction, speed, spin and lifetime. Because OnDestroy destroys
 * whatever was passed in, each instance needs its own assets.
 */
using System;
using UnityEngine;

namespace DalbeVel
{
    /// <summary>
    /// Keeps a generated sprite and texture only so they are destroyed along with this GameObject,
    /// because assets created at runtime are not freed when the object using them goes away.
    /// </summary>
    public class DestroyerGeneratedSpriteCleanup : MonoBehaviour
    {
        private Sprite sprite;
        private Texture2D texture;

        public void Initialize(Sprite generatedSprite, Texture2D generatedTexture)
        {
            this.sprite = generatedSprite;
            this.texture = generatedTexture;
        }

        private void OnDestroy()
        {
            if (this.sprite != null)
                UnityEngine.Object.Destroy(this.sprite);
            if (this.texture != null)
                UnityEngine.Object.Destroy(this.texture);
        }
    }

    public class DestroyerProtectedFlash : MonoBehaviour
    {
        private const float Lifetime = 0.22f;

        private SpriteRenderer spriteRenderer;
        private Sprite sprite;
        private Texture2D texture;
        private float age;
        private Color baseColor;

        public void Initialize(SpriteRenderer renderer, Sprite flashSprite, Texture2D flashTexture, int seed)
        {
            this.spriteRenderer = renderer;
            this.sprite = flashSprite;
            this.texture = flashTexture;
            // Offset 313 picks one point between the two amber tints for each seed, so a given
            // seed always flashes the same color.
            this.baseColor = Color.Lerp(
                new Color(1f, 0.76f, 0.18f, 0.78f),
                new Color(1f, 0.95f, 0.55f, 0.86f),
                DestroyerChunkManager.Hash01(seed, 313));
            this.ApplyColor(this.baseColor);
        }

        private void Update()
        {
            float dt = TimeHandler.deltaTime;
            this.age += dt;

            // Fade runs from 0 to 1 over Lifetime; at age 0.11 the alpha is half that of
            // baseColor.
            float fade = Mathf.Clamp01(this.age / Lifetime);
            Color color = this.baseColor;
            color.a *= 1f - fade;
            this.ApplyColor(color);

            // Destroying the GameObject runs OnDestroy, which frees the flash sprite and texture.
            if (this.age >= Lifetime)
                UnityEngine.Object.Destroy(this.gameObject);
        }

        private void ApplyColor(Color color)
        {
            if (this.spriteRenderer != null)
                this.spriteRenderer.color = color;
        }

        private void OnDestroy()
        {
            if (this.sprite != null)
                UnityEngine.Object.Destroy(this.sprite);
            if (this.texture != null)
                UnityEngine.Object.Destroy(this.texture);
        }
    }

    public class DestroyerDebris : MonoBehaviour
    {
        private Vector2 velocity;
        private float angularVelocity;
        private Mesh mesh;
        private Material material;
        private float lifetime;
        private float age;

        public void Initialize(Vector2 hitPoint, int seed, int chunkIndex, Mesh debrisMesh, Material debrisMaterial)
        {
            this.mesh = debrisMesh;
            this.material = debrisMaterial;

            // Debris flies away from the hit point. When it sits within about 0.03 units of that
            // point (0.001 is a squared distance), a seeded angle is used instead, so Normalize
            // never gets a near-zero vector.
            Vector2 dir = (Vector2)this.transform.position - hitPoint;
            if (dir.sqrMagnitude < 0.001f)
            {
                float angle = DestroyerChunkManager.Hash01(seed, chunkIndex) * Mathf.PI * 2f;
                dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            }
            dir.Normalize();

            // Offsets 91, 117, 173 and 219 give speed, upward lift, spin and lifetime separate
            // hash values for the same chunk.
            float speed = Mathf.Lerp(1.6f, 4.2f, DestroyerChunkManager.Hash01(seed, chunkIndex + 91));
            this.velocity = dir * speed + Vector2.up * Mathf.Lerp(0.2f, 1.1f, DestroyerChunkManager.Hash01(seed, chunkIndex + 117));
            this.angularVelocity = Mathf.Lerp(-360f, 360f, DestroyerChunkManager.Hash01(seed, chunkIndex + 173));
            this.lifetime = Mathf.Lerp(0.55f, 0.95f, DestroyerChunkManager.Hash01(seed, chunkIndex + 219));
        }

        private void Update()
        {
            float dt = TimeHandler.deltaTime;
            this.age += dt;
            // Gravity of 3.5 units per second squared: an upward lift of 1.1 is cancelled after
            // about 0.31 s.
            this.velocity += Vector2.down * 3.5f * dt;
            this.transform.position += (Vector3)(this.velocity * dt);
            this.transform.Rotate(0f, 0f, this.angularVelocity * dt);

            if (this.material != null && this.material.HasProperty("_Color"))
            {
                Color color = Color.white;
                // Alpha reaches zero at lifetime, the same frame the object is destroyed.
                color.a = Mathf.Clamp01(1f - this.age / this.lifetime);
                this.material.SetColor("_Color", color);
            }

            if (this.age >= this.lifetime)
                UnityEngine.Object.Destroy(this.gameObject);
        }

        private void OnDestroy()
        {
            if (this.mesh != null)
                UnityEngine.Object.Destroy(this.mesh);
            if (this.material != null)
                UnityEngine.Object.Destroy(this.material);
        }
    }
}
