/*
 * Two short visual effects that animate themselves in Update and destroy their own GameObject when
 * timer / life reaches 1. TeleportGhostEffect copies a sprite into an afterimage that fades and
 * grows. Run must be called before its first Update, because Update writes to the renderer that
 * Run creates. TeleportWaveEffect builds a looped 32-point LineRenderer circle in Start. Each
 * frame it widens the circle from radius 0.1 to maxRadius and fades and thins the line. Set color
 * before Start if the first frame should show it.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Afterimage ghost effect that fades out and grows slightly over 0.8 seconds.
    /// </summary>
    public class TeleportGhostEffect : MonoBehaviour
    {
        /// <summary>
        /// Lifetime in seconds; after 0.4 s the progress is 0.4 / 0.8 = 0.5, so alpha is 0.3 and
        /// scale is 1.15 times the start scale.
        /// </summary>
        private float life = 0.8f;
        private float timer = 0f;
        private SpriteRenderer sr;
        private Color ghostColor;
        private Vector3 initialScale;

        public void Run(Vector3 pos, Vector3 scale, SpriteRenderer source, Material mat, Color color)
        {
            transform.position = pos;
            transform.localScale = scale;
            // Kept apart so Update scales from this base each frame and the growth does not
            // compound.
            initialScale = scale;
            // Alpha 0.6 is the start opacity that Update lerps down to 0.
            ghostColor = new Color(color.r, color.g, color.b, 0.6f);

            // Create clone sprite renderer
            sr = gameObject.AddComponent<SpriteRenderer>();
            // With a null source no sprite is assigned, so the ghost shows nothing but still runs
            // out its timer.
            if (source != null)
            {
                sr.sprite = source.sprite;
                sr.flipX = source.flipX;
            }
            sr.material = mat;
            sr.color = ghostColor;
            // On the MostFront layer, order 40 draws above the boost trails and particles (orders
            // 0 and 1) and below the wave ring (order 50).
            sr.sortingLayerName = "MostFront";
            sr.sortingOrder = 40;
        }

        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / life;

            // Destroy takes effect at the end of the frame, so the return skips this frame's color
            // and scale writes.
            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Fade out
            sr.color = new Color(ghostColor.r, ghostColor.g, ghostColor.b, Mathf.Lerp(0.6f, 0f, progress));
            // Grow slightly
            transform.localScale = initialScale * (1f + progress * 0.3f);
        }
    }

    /// <summary>
    /// Expanding wave ring effect at teleport exit point. Fades and expands over 0.65s.
    /// Creates a LineRenderer in a circle shape.
    /// </summary>
    public class TeleportWaveEffect : MonoBehaviour
    {
        public Color color = new Color(0.4f, 0.85f, 1f, 1f);
        private float life = 0.65f;
        private float timer = 0f;
        private LineRenderer line;
        /// <summary>
        /// Final ring radius in local units; Update lerps to it from the 0.1 radius set in Start.
        /// </summary>
        public float maxRadius = 2f;

        private void Start()
        {
            line = gameObject.AddComponent<LineRenderer>();
            // Local space makes the points offsets from this object's center, so the ring moves
            // with its transform.
            line.useWorldSpace = false;
            line.loop = true;
            line.startWidth = 0.25f;
            line.endWidth = 0.25f;
            // Sprites/Default uses the line colors, so the alpha fade in Update shows.
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 50;

            // 32 points; loop joins the last point back to the first to close the ring.
            int positions = 32;
            line.positionCount = positions;

            for (int i = 0; i < positions; i++)
            {
                // Each step is 2π/32 ≈ 0.196 rad, so i = 8 falls at 90°.
                float angle = ((float)i / positions) * Mathf.PI * 2f;
                float x = Mathf.Cos(angle) * 0.1f;
                float y = Mathf.Sin(angle) * 0.1f;
                line.SetPosition(i, new Vector3(x, y, 0f));
            }
        }

        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / life;

            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Expand wave
            float currentRadius = Mathf.Lerp(0.1f, maxRadius, progress);
            // The point count is read back from the line so this loop matches the one in Start.
            int positions = line.positionCount;

            for (int i = 0; i < positions; i++)
            {
                // Example with maxRadius 2: at progress 0.5 the radius is Lerp(0.1, 2, 0.5) =
                // 1.05.
                float angle = ((float)i / positions) * Mathf.PI * 2f;
                float x = Mathf.Cos(angle) * currentRadius;
                float y = Mathf.Sin(angle) * currentRadius;
                line.SetPosition(i, new Vector3(x, y, 0f));
            }

            // Fade out
            Color newColor = new Color(color.r, color.g, color.b, Mathf.Lerp(1f, 0f, progress));
            line.startColor = newColor;
            line.endColor = newColor;

            // Thin out
            line.startWidth = Mathf.Lerp(0.25f, 0.04f, progress);
            // End width copies start width so the ring stays even: 0.25 at the start, 0.145
            // halfway, 0.04 at the end.
            line.endWidth = line.startWidth;
        }
    }
}
