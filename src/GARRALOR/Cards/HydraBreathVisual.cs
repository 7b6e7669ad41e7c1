/*
 * Adds crackling arcs around a projectile. Four short polylines are drawn within a radius of 0.36
 * of this object and re-randomized every 0.045 s. A wider, dark copy of the first arc serves as
 * its outline. If Start finds no ProjectileHit among the parents, it builds nothing, and Update
 * stays idle because arcs remains null. OnDestroy destroys the line objects this component
 * created.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Визуальные аспекты Hydra Breath: электрическая дуга на пуле.
    /// </summary>
    public class HydraBreathBulletVisual : MonoBehaviour
    {
        private const int ARC_COUNT = 4;
        private const int ARC_POINTS = 5;
        private const float ARC_REFRESH = 0.045f;
        private const float ARC_RADIUS = 0.36f;

        private ProjectileHit projectile;
        private LineRenderer[] arcs;
        private LineRenderer outlineArc;
        private float arcTimer;
        private static Material sharedMaterial;

        /// <summary>
        /// Public, so other code can reuse the core tint.
        /// </summary>
        public static readonly Color CORE_COLOR = new Color(0.55f, 1f, 0.25f);
        private static readonly Color ARC_COLOR = new Color(0.75f, 1f, 0.4f);
        private static readonly Color OUTLINE_COLOR = new Color(0.02f, 0.16f, 0.02f);

        /// <summary>
        /// Public lazy accessor. The first call creates a Sprites/Default material that all arcs
        /// share.
        /// </summary>
        public static Material GetSharedMaterial()
        {
            if (sharedMaterial == null)
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            return sharedMaterial;
        }

        private void Start()
        {
            projectile = GetComponentInParent<ProjectileHit>();
            if (projectile == null) return;

            CreateArcs();
            RefreshArcs();
        }

        private void CreateArcs()
        {
            // The outline is 0.095 wide and sorted at 3, behind arcs 0 to 3 at orders 5 to 8. It
            // has the same geometry as arc 0, so that arc gets a dark border.
            outlineArc = CreateArcLine("ArcOutline", 0.095f, OUTLINE_COLOR, 3);
            arcs = new LineRenderer[ARC_COUNT];
            for (int i = 0; i < ARC_COUNT; i++)
                arcs[i] = CreateArcLine($"Arc_{i}", 0.05f, i == 0 ? CORE_COLOR : ARC_COLOR, 5 + i);
        }

        private LineRenderer CreateArcLine(string name, float width, Color color, int sortingOrder)
        {
            var arcObj = new GameObject(name);
            // SetParent keeps the world position, so the next line resets the child to this
            // object's centre.
            arcObj.transform.SetParent(transform);
            arcObj.transform.localPosition = Vector3.zero;

            var lr = arcObj.AddComponent<LineRenderer>();
            lr.material = GetSharedMaterial();
            lr.positionCount = ARC_POINTS;
            lr.useWorldSpace = false;
            lr.numCapVertices = 2;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            lr.sortingOrder = sortingOrder;
            lr.startWidth = width;
            // Each arc narrows to 40% width and fades to alpha 0.25 at its last point, so it looks
            // like a tapering spark.
            lr.endWidth = width * 0.4f;
            lr.startColor = color;
            lr.endColor = new Color(color.r, color.g, color.b, 0.25f);

            return lr;
        }

        private void Update()
        {
            if (arcs == null) return;
            arcTimer += Time.deltaTime;
            // Re-randomizes at most once per 0.045 s, and resets the timer to 0 rather than
            // subtracting.
            if (arcTimer < ARC_REFRESH) return;
            arcTimer = 0f;
            RefreshArcs();
        }

        private void RefreshArcs()
        {
            for (int i = 0; i < arcs.Length; i++)
            {
                if (arcs[i] == null) continue;

                float startAngle = Random.Range(0f, Mathf.PI * 2f);
                // Each arc sweeps 2.2 to 4.2 radians. Every point gets its own radius of 0.162 to
                // 0.36, which makes the jagged outline.
                float sweep = Random.Range(2.2f, 4.2f);

                for (int p = 0; p < ARC_POINTS; p++)
                {
                    float t = p / (float)(ARC_POINTS - 1);
                    float angle = startAngle + sweep * t;
                    float radius = ARC_RADIUS * Random.Range(0.45f, 1f);

                    Vector3 pos = new Vector3(
                        Mathf.Cos(angle) * radius,
                        Mathf.Sin(angle) * radius,
                        0f
                    );
                    arcs[i].SetPosition(p, pos);
                }

                // Копируем геометрию core-дуги в обводку
                if (i == 0 && outlineArc != null)
                {
                    for (int p = 0; p < ARC_POINTS; p++)
                        outlineArc.SetPosition(p, arcs[0].GetPosition(p));
                }
            }
        }

        private void OnDestroy()
        {
            if (outlineArc != null && outlineArc.gameObject != null)
                Destroy(outlineArc.gameObject);
            if (arcs == null) return;
            for (int i = 0; i < arcs.Length; i++)
            {
                if (arcs[i] != null && arcs[i].gameObject != null)
                    Destroy(arcs[i].gameObject);
            }
        }
    }
}
