/*
 * Draws a short-lived electric ring on a player: a jittering flattened ellipse with a dark
 * outline, three random arcs across it, and a glow flash while it collapses. Spawn parents a new
 * object to the victim, registers it with HydraBreathManager and builds every renderer under a
 * RingRoot child. Each Update advances one 0.75 s timeline. The ring rises and grows, then shrinks
 * and fades, and finally the object destroys itself. The material and glow sprite are static, so
 * every cloud shares them.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;

namespace DalbeVel.Cards
{
    public class HydraBreathPoisonCloud : MonoBehaviour
    {
        private static readonly Color OUTLINE_COLOR = new Color(0.02f, 0.14f, 0.02f);
        private static readonly Color RING_COLOR = new Color(0.45f, 1f, 0.18f);
        private static readonly Color ARC_COLOR = new Color(0.75f, 1f, 0.45f);
        private static readonly Color FLASH_COLOR = new Color(0.8f, 1f, 0.5f);
        /// <summary>
        /// RISE_DURATION is the whole lifetime. COLLAPSE_START is the fraction of it at which
        /// shrinking begins, here 0.72 × 0.75 = 0.54 s.
        /// </summary>
        private const float RISE_DURATION = 0.75f;
        private const float BASE_HEIGHT = 1.3f;
        private const float COLLAPSE_START = 0.72f;
        private const int RING_SEGMENTS = 32;
        /// <summary>
        /// Half-axes of the ellipse at scale 1. The width of 0.515 against a height of 0.21 gives a
        /// flattened ring.
        /// </summary>
        private const float RING_RADIUS_X = 0.515f;
        private const float RING_RADIUS_Y = 0.21f;
        private const int ARC_COUNT = 3;
        private const int ARC_POINTS = 6;
        /// <summary>
        /// Seconds between re-randomizing the ring jitter and the arcs. Frames in between reuse the
        /// last shapes.
        /// </summary>
        private const float ELECTRIC_REFRESH = 0.04f;

        private float elapsed;
        private float electricTimer;
        private Transform ringRoot;
        private LineRenderer outlineRing;
        private LineRenderer ring;
        private LineRenderer[] arcs;
        private float[] ringJitter;
        private SpriteRenderer flash;
        private static Sprite glowSprite;
        private static Material sharedMaterial;

        /// <summary>
        /// Building the shared material and sprite ahead of time keeps the first Spawn from paying
        /// for texture generation.
        /// </summary>
        public static void Prewarm()
        {
            GetSharedMaterial();
            GetGlowSprite();
        }

        public static void Spawn(Player victim)
        {
            if (victim == null) return;
            var cloudGO = new GameObject("HydraPoisonCloud");
            // With worldPositionStays false, a zero localPosition puts the cloud at the player's
            // origin, and it moves with the player.
            cloudGO.transform.SetParent(victim.transform, false);
            cloudGO.transform.localPosition = Vector3.zero;

            var cloud = cloudGO.AddComponent<HydraBreathPoisonCloud>();
            cloud.Initialize();
        }

        private void Initialize()
        {
            // Registering before building lets the manager destroy this cloud at point end even
            // partway through its animation.
            HydraBreathManager.Register(this);
            BuildCloud();
        }

        private void BuildCloud()
        {
            var rootObj = new GameObject("RingRoot");
            rootObj.transform.SetParent(transform, false);
            // This starting offset only holds until the first Update, which overwrites it.
            rootObj.transform.localPosition = new Vector3(0f, -0.65f, 0f);
            ringRoot = rootObj.transform;

            float coreWidth = 0.065f;

            // The outline is 2.6× wider and sorted at 48, under the ring (50) and the arcs (51).
            // It shares the ring's positions, so it shows as a dark border.
            outlineRing = CreateLine("RingOutline", RING_SEGMENTS, coreWidth * 2.6f, OUTLINE_COLOR, 48, loop: true);
            ring = CreateLine("Ring", RING_SEGMENTS, coreWidth, RING_COLOR, 50, loop: true);

            arcs = new LineRenderer[ARC_COUNT];
            for (int i = 0; i < ARC_COUNT; i++)
                arcs[i] = CreateLine($"Arc_{i}", ARC_POINTS, coreWidth * 0.65f, ARC_COLOR, 51, loop: false);

            // One jitter value per ring vertex, shared by the ring and its outline.
            ringJitter = new float[RING_SEGMENTS];
            RandomizeRingJitter();

            var flashGO = new GameObject("CollapseFlash");
            flashGO.transform.SetParent(ringRoot, false);
            flash = flashGO.AddComponent<SpriteRenderer>();
            flash.sprite = GetGlowSprite();
            // The flash starts fully transparent and stays that way until the collapse phase.
            flash.color = new Color(FLASH_COLOR.r, FLASH_COLOR.g, FLASH_COLOR.b, 0f);
            flash.sortingLayerName = "MostFront";
            flash.sortingOrder = 52;
        }

        private LineRenderer CreateLine(string name, int points, float width, Color color, int sortingOrder, bool loop)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(ringRoot, false);

            var lr = obj.AddComponent<LineRenderer>();
            lr.material = GetSharedMaterial();
            lr.positionCount = points;
            lr.useWorldSpace = false;
            lr.loop = loop;
            lr.numCapVertices = 2;
            lr.numCornerVertices = 2;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            lr.sortingLayerName = "MostFront";
            lr.sortingOrder = sortingOrder;
            lr.startWidth = width;
            lr.endWidth = width;
            // Lines start at alpha 0. Only ApplyAlpha in Update makes them visible.
            lr.startColor = new Color(color.r, color.g, color.b, 0f);
            lr.endColor = new Color(color.r, color.g, color.b, 0f);

            return lr;
        }

        private void RandomizeRingJitter()
        {
            for (int i = 0; i < ringJitter.Length; i++)
                ringJitter[i] = Random.Range(-0.09f, 0.13f);
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // tRise runs from 0 to 1 over the lifetime and is the single clock for all phases
            // below.
            float tRise = Mathf.Clamp01(elapsed / RISE_DURATION);

            float rawRise = Mathf.Clamp01(tRise / COLLAPSE_START);
            // rawRise reaches 1 at COLLAPSE_START. The quadratic ease-out slows near the top: at
            // tRise 0.36, rawRise is 0.5 and easedRise is 0.75.
            float easedRise = 1f - (1f - rawRise) * (1f - rawRise);

            float cloudHeight = BASE_HEIGHT;
            if (ringRoot != null)
            {
                // With height 1.3, the ring climbs from -0.442 to 0.208 in local Y.
                float baseY = Mathf.Lerp(-cloudHeight * 0.34f, cloudHeight * 0.16f, easedRise);
                ringRoot.localPosition = new Vector3(0f, baseY, 0f);
            }

            float collapseScale;
            float collapseT = 0f;
            if (tRise < COLLAPSE_START)
            {
                collapseScale = Mathf.Lerp(0.5f, 1.05f, easedRise);
            }
            else
            {
                // collapseT maps the last 28% of the timeline to 0..1. Squaring it makes the
                // shrink speed up. For example, tRise 0.86 gives collapseT 0.5, and Lerp(1.05,
                // 0.06, 0.25) gives a scale of 0.8025.
                collapseT = (tRise - COLLAPSE_START) / (1f - COLLAPSE_START);
                collapseScale = Mathf.Lerp(1.05f, 0.06f, collapseT * collapseT);
            }

            float rx = RING_RADIUS_X * collapseScale;
            float ry = RING_RADIUS_Y * collapseScale;

            // Fade in/out управляется одной переменной lineAlpha
            float lineAlpha;
            // Fades in over the first 10% and out over the last 10%. At tRise 0.95, alpha is 0.5.
            if (tRise < 0.1f) lineAlpha = tRise / 0.1f;
            else if (tRise < 0.9f) lineAlpha = 1f;
            else lineAlpha = 1f - (tRise - 0.9f) / 0.1f;

            // Oscillates between 0.64 and 1.0 at about 7.5 cycles per second.
            float flicker = 0.82f + Mathf.Sin(Time.time * 47f) * 0.18f;

            UpdateFlash(collapseT);

            electricTimer += Time.deltaTime;
            bool refreshElectric = electricTimer >= ELECTRIC_REFRESH;
            if (refreshElectric)
            {
                electricTimer = 0f;
                RandomizeRingJitter();
            }

            // Ring geometry updates every frame because the radii change every frame.
            UpdateRingGeometry(rx, ry);

            // Arcs are rebuilt only on refresh ticks, using that tick's radii, so between ticks
            // they keep their previous size.
            if (refreshElectric)
                RefreshArcs(rx, ry);

            ApplyAlpha(outlineRing, OUTLINE_COLOR, lineAlpha * 0.9f);
            ApplyAlpha(ring, RING_COLOR, lineAlpha * flicker);
            for (int i = 0; i < arcs.Length; i++)
                ApplyAlpha(arcs[i], ARC_COLOR, lineAlpha * flicker * 0.85f);

            // The cloud ends itself here. Its OnDestroy then unregisters it.
            if (elapsed >= RISE_DURATION)
                Destroy(gameObject);
        }

        private void UpdateFlash(float collapseT)
        {
            if (flash == null) return;

            if (collapseT <= 0f)
            {
                flash.color = new Color(FLASH_COLOR.r, FLASH_COLOR.g, FLASH_COLOR.b, 0f);
                return;
            }

            // sin(π·collapseT) is 0 at both ends of the collapse and peaks at collapseT 0.5, where
            // alpha reaches 0.85. Meanwhile the glow scale grows from 0.28 to 0.97.
            float pulse = Mathf.Sin(Mathf.Clamp01(collapseT) * Mathf.PI);
            flash.color = new Color(FLASH_COLOR.r, FLASH_COLOR.g, FLASH_COLOR.b, pulse * 0.85f);
            float scale = Mathf.Lerp(0.28f, 0.97f, collapseT);
            flash.transform.localScale = new Vector3(scale, scale, 1f);
        }

        private void UpdateRingGeometry(float rx, float ry)
        {
            for (int i = 0; i < RING_SEGMENTS; i++)
            {
                // Vertices are evenly spaced at 2π/32 intervals. The loop flag on both lines
                // closes the last vertex back to the first.
                float angle = i / (float)RING_SEGMENTS * Mathf.PI * 2f;
                float jitter = 1f + ringJitter[i];

                Vector3 pos = new Vector3(
                    Mathf.Cos(angle) * rx * jitter,
                    Mathf.Sin(angle) * ry * jitter,
                    0f
                );

                ring.SetPosition(i, pos);
                outlineRing.SetPosition(i, pos);
            }
        }

        private void RefreshArcs(float rx, float ry)
        {
            // Endpoints lie on the unjittered ellipse and are 1.8 to 4.4 radians apart. Only the
            // interior points are pushed off the straight chord, by up to 0.166.
            float arcInterior = 0.166f;

            for (int i = 0; i < arcs.Length; i++)
            {
                float startAngle = Random.Range(0f, Mathf.PI * 2f);
                float endAngle = startAngle + Random.Range(1.8f, 4.4f);

                Vector3 from = new Vector3(Mathf.Cos(startAngle) * rx, Mathf.Sin(startAngle) * ry, 0f);
                Vector3 to = new Vector3(Mathf.Cos(endAngle) * rx, Mathf.Sin(endAngle) * ry, 0f);

                arcs[i].SetPosition(0, from);
                for (int p = 1; p < ARC_POINTS - 1; p++)
                {
                    // With ARC_POINTS at 6, interior points sit at 0.2, 0.4, 0.6 and 0.8 along the
                    // chord before the random offset.
                    Vector3 mid = Vector3.Lerp(from, to, p / (float)(ARC_POINTS - 1));
                    mid += (Vector3)(Random.insideUnitCircle * arcInterior);
                    arcs[i].SetPosition(p, mid);
                }
                arcs[i].SetPosition(ARC_POINTS - 1, to);
            }
        }

        private static void ApplyAlpha(LineRenderer lr, Color baseColor, float alpha)
        {
            if (lr == null) return;
            // Clamping keeps alpha within 0..1; lineAlpha can dip below 0 on the frame that
            // overshoots the lifetime.
            var c = new Color(baseColor.r, baseColor.g, baseColor.b, Mathf.Clamp01(alpha));
            lr.startColor = c;
            lr.endColor = c;
        }

        private static Material GetSharedMaterial()
        {
            if (sharedMaterial == null)
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            return sharedMaterial;
        }

        private static Sprite GetGlowSprite()
        {
            if (glowSprite != null) return glowSprite;

            // Builds a 64×64 white radial glow once. Alpha falls as the cube of 1 − dist/32, so a
            // pixel 16 px from the centre gets 0.125, and the edge gets 0. At 64 pixels per unit,
            // the sprite is one world unit across.
            var tex = new Texture2D(64, 64);
            var pixels = new Color[4096];
            var center = new Vector2(32f, 32f);
            float radius = 32f;

            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    float strength = Mathf.Clamp01(1f - dist / radius);
                    pixels[y * 64 + x] = new Color(1f, 1f, 1f, strength * strength * strength);
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();
            glowSprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
            return glowSprite;
        }

        private void OnDestroy()
        {
            // Removes this cloud from the manager whether it expired on its own or was destroyed
            // at point end.
            HydraBreathManager.Unregister(this);
        }
    }
}
