/*
 * Shows a brief yellow ring that expands and fades at a world position, then destroys itself.
 * Create makes a standalone object and stores a clamped scale, Start builds a looped 32-point
 * LineRenderer, and each Update redraws the ring.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ScorpionImpactEffect : MonoBehaviour
    {
        private static readonly Color YELLOW = new Color(1f, 0.82f, 0.08f, 1f);
        private LineRenderer ring;
        private float elapsed;
        private float radiusScale = 1f;

        public static void Create(Vector3 position, float scale)
        {
            GameObject obj = new GameObject("ScorpionImpactEffect");
            obj.transform.position = position;
            ScorpionImpactEffect effect = obj.AddComponent<ScorpionImpactEffect>();
            // The scale never drops below 0.5, so the final radius is at least 0.85 units; a scale
            // of 2 grows the ring from 0.15 to 3.4 units.
            effect.radiusScale = Mathf.Max(0.5f, scale);
        }

        private void Start()
        {
            ring = gameObject.AddComponent<LineRenderer>();
            ring.material = ScorpionVisualResources.SharedMaterial;
            ring.loop = true;
            // Points are in local space, so the ring stays centered on the object's position.
            ring.useWorldSpace = false;
            ring.positionCount = 32;
            ring.startWidth = 0.16f;
            ring.endWidth = 0.16f;
            ring.sortingLayerName = "MostFront";
            ring.sortingOrder = 52;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // Progress runs from 0 to 1 over 0.45 seconds; at 0.225 s both radius and fade are
            // halfway, so alpha is 0.5.
            float normalized = Mathf.Clamp01(elapsed / 0.45f);
            float radius = Mathf.Lerp(0.15f, 1.7f * radiusScale, normalized);
            for (int i = 0; i < ring.positionCount; i++)
            {
                float a = i / (float)ring.positionCount * Mathf.PI * 2f;
                ring.SetPosition(i, new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0f));
            }
            Color color = new Color(YELLOW.r, YELLOW.g, YELLOW.b, 1f - normalized);
            ring.startColor = color;
            ring.endColor = color;
            // The last frame is drawn at full radius with alpha 0 before the object is removed.
            if (normalized >= 1f)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
        }
    }
}
