/*
 * Draws a short red drain effect from one point to another: a line whose far end sweeps from the
 * source to the target while fading, plus five small glowing dots that each follow a curved path
 * across the same span. SpawnEffect builds a fresh GameObject and calls Initialize, which sets up
 * the line and creates the dots as children. Each dot carries a SoulParticleMover that animates it
 * on its own. The parent's Update drives the line and destroys the whole effect 0.3 s after its
 * 0.4 s sweep, and OnDestroy then removes the dots, line and material it created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ReaperSoulEffect : MonoBehaviour
    {
        private Vector3 startPos;
        private Vector3 endPos;
        /// <summary>
        /// Seconds the line takes to reach the target. Each dot also uses this as its flight time,
        /// and the parent lives this plus 0.3 s.
        /// </summary>
        private float duration = 0.4f;
        private float elapsed = 0f;
        private LineRenderer lineRenderer;
        private Material lineMaterial;
        /// <summary>
        /// Child dot objects, kept so OnDestroy can remove any that are still alive.
        /// </summary>
        private List<GameObject> particles = new List<GameObject>();
        private static readonly Color SOUL_START_COLOR = new Color(0.95f, 0.15f, 0.15f, 0.9f);
        private static readonly Color SOUL_END_COLOR = new Color(0.5f, 0.05f, 0.05f, 0f);
        
        /// <summary>
        /// Callers keep no reference: the effect owns its own GameObject and removes itself when
        /// finished.
        /// </summary>
        public static void SpawnEffect(Vector3 from, Vector3 to)
        {
            GameObject effectObj = new GameObject("ReaperSoulDrainEffect");
            ReaperSoulEffect effect = effectObj.AddComponent<ReaperSoulEffect>();
            effect.Initialize(from, to);
        }
        
        public void Initialize(Vector3 from, Vector3 to)
        {
            startPos = from;
            endPos = to;
            
            // Create main line
            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, startPos);
            // Both points start at the source, so the line has zero length on the first frame;
            // Update then moves only point 1.
            lineRenderer.SetPosition(1, startPos);
            lineRenderer.startWidth = 0.15f;
            lineRenderer.endWidth = 0.05f;
            lineRenderer.startColor = SOUL_START_COLOR;
            lineRenderer.endColor = SOUL_END_COLOR;
            
            // The material is created per effect, so OnDestroy destroys it explicitly; Unity does
            // not free runtime-created materials along with the renderer.
            lineMaterial = new Material(Shader.Find("Sprites/Default"));
            lineRenderer.material = lineMaterial;
            lineRenderer.sortingLayerName = "MostFront";
            // Dots use order 51 on the same layer, so they draw over this line.
            lineRenderer.sortingOrder = 50;
            
            // Create soul particles
            for (int i = 0; i < 5; i++)
            {
                // Staggers the dots at delays of 0, 0.06, 0.12, 0.18 and 0.24 s. The last dot
                // lands at 0.64 s, before the parent's teardown at 0.7 s.
                CreateParticle(i * 0.06f);
            }
        }
        
        private void CreateParticle(float delay)
        {
            GameObject particle = new GameObject("SoulParticle");
            particle.transform.SetParent(this.transform);
            particle.transform.position = startPos;
            
            SpriteRenderer sr = particle.AddComponent<SpriteRenderer>();
            // Each dot builds its own texture and sprite rather than sharing one.
            sr.sprite = CreateCircleSprite();
            sr.color = SOUL_START_COLOR;
            sr.sortingLayerName = "MostFront";
            sr.sortingOrder = 51;
            
            // This random size holds only while the dot waits out its delay; once the dot moves,
            // SoulParticleMover overwrites localScale every frame.
            float scale = Random.Range(0.08f, 0.15f);
            particle.transform.localScale = Vector3.one * scale;
            
            SoulParticleMover mover = particle.AddComponent<SoulParticleMover>();
            mover.Initialize(startPos, endPos, duration, delay, SOUL_START_COLOR);
            
            particles.Add(particle);
        }
        
        /// <summary>
        /// Builds a 32x32 soft white disc whose alpha falls off quadratically from the centre, so
        /// the SpriteRenderer colour alone sets its tint.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D texture = new Texture2D(size, size);
            Color[] colors = new Color[size * size];
            Vector2 center = new Vector2(size / 2f, size / 2f);
            float radius = size / 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    if (dist < radius)
                    {
                        // A pixel 8 from the centre gives 1 - 8/16 = 0.5, and squaring that gives
                        // alpha 0.25. Pixels at distance 16 or more are fully transparent.
                        float alpha = 1f - (dist / radius);
                        colors[y * size + x] = new Color(1, 1, 1, alpha * alpha);
                    }
                    else
                    {
                        colors[y * size + x] = Color.clear;
                    }
                }
            }
            
            texture.SetPixels(colors);
            texture.Apply();
            
            // At 32 pixels per unit the sprite is one world unit across before scaling.
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 32);
        }
        
        void Update()
        {
            elapsed += Time.deltaTime;
            // Progress is clamped so it stays at 1 during the extra 0.3 s the object lingers.
            float t = Mathf.Clamp01(elapsed / duration);
            
            // Update main line
            if (lineRenderer != null)
            {
                lineRenderer.SetPosition(1, Vector3.Lerp(startPos, endPos, t));
                
                Color startColor = SOUL_START_COLOR;
                Color endColor = SOUL_END_COLOR;
                // Both ends fade with progress. For example, at t = 0.5 the source end's alpha is
                // 0.9 * 0.5 = 0.45, and at t = 1 the line is invisible though still present.
                startColor.a *= (1f - t);
                endColor.a *= (1f - t);
                lineRenderer.startColor = startColor;
                lineRenderer.endColor = endColor;
            }
            
            // The 0.3 s margin gives the delayed dots time to finish (the last at 0.64 s) before
            // the parent and its children are removed.
            if (elapsed >= duration + 0.3f)
            {
                Destroy(gameObject);
            }
        }
        
        /// <summary>
        /// The dots are children and would go with the parent anyway; the null check skips dots
        /// that already destroyed themselves on arrival.
        /// </summary>
        void OnDestroy()
        {
            foreach (var p in particles)
            {
                if (p != null)
                    Destroy(p);
            }
            particles.Clear();
            
            if (lineRenderer != null)
            {
                Destroy(lineRenderer);
                lineRenderer = null;
            }
            if (lineMaterial != null)
            {
                Destroy(lineMaterial);
                lineMaterial = null;
            }
        }
    }
    
    /// <summary>
    /// Moves one dot along a randomly bent quadratic curve from start to end. It fades in, holds,
    /// then fades out while shrinking, and destroys itself on arrival.
    /// </summary>
    public class SoulParticleMover : MonoBehaviour
    {
        private Vector3 startPos;
        private Vector3 endPos;
        private float duration;
        private float delay;
        private float elapsed = 0f;
        private SpriteRenderer spriteRenderer;
        private Color baseColor;
        private Vector3 offset;
        
        public void Initialize(Vector3 from, Vector3 to, float dur, float del, Color color)
        {
            startPos = from;
            endPos = to;
            duration = dur;
            delay = del;
            baseColor = color;
            spriteRenderer = GetComponent<SpriteRenderer>();
            
            // Random bend of up to 0.3 units on x and y, fixed for the whole flight so the curve
            // does not jitter.
            offset = new Vector3(
                Random.Range(-0.3f, 0.3f),
                Random.Range(-0.3f, 0.3f),
                0f
            );
            
            // Starts fully transparent, so the dot stays hidden at the source until its delay
            // passes.
            if (spriteRenderer != null)
                spriteRenderer.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
        }
        
        void Update()
        {
            elapsed += Time.deltaTime;
            
            // Nothing updates during the delay, so position, colour and the random creation scale
            // stay as set.
            if (elapsed < delay) return;
            
            // Progress counts from the end of the delay, so every dot takes the full duration
            // whenever it starts.
            float t = Mathf.Clamp01((elapsed - delay) / duration);
            // The control point is the midpoint shifted by the offset; the curve still begins and
            // ends exactly at the two points.
            Vector3 control = (startPos + endPos) / 2f + offset;
            transform.position = QuadraticBezier(startPos, control, endPos, t);
            
            if (spriteRenderer != null)
            {
                float alpha;
                // The fade has a trapezoid shape: t = 0.15 gives 0.5, t from 0.3 to 0.7 gives 1,
                // and t = 0.85 gives 0.5. The result is then scaled by 0.8 to give the final
                // alpha.
                if (t < 0.3f)
                    alpha = t / 0.3f;
                else if (t > 0.7f)
                    alpha = (1f - t) / 0.3f;
                else
                    alpha = 1f;
                
                spriteRenderer.color = new Color(baseColor.r, baseColor.g, baseColor.b, alpha * 0.8f);
            }
            
            // Shrinks from 0.12 down to 0.3 * 0.12 = 0.036 over the flight.
            transform.localScale = Vector3.one * Mathf.Lerp(1f, 0.3f, t) * 0.12f;
            
            if (t >= 1f)
                Destroy(gameObject);
        }
        
        /// <summary>
        /// Lerping between two lerps gives the point at t on the curve from a to c, pulled toward
        /// b.
        /// </summary>
        private Vector3 QuadraticBezier(Vector3 a, Vector3 b, Vector3 c, float t)
        {
            return Vector3.Lerp(Vector3.Lerp(a, b, t), Vector3.Lerp(b, c, t), t);
        }
    }
}
