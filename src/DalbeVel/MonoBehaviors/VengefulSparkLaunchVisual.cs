/*
 * Draws a short launch effect: a tapered glowing streak that shoots 3.1 units from just ahead of a
 * point, with a traveling dot, two expanding rings at the launch point, and five wobbling sparks.
 * Create builds a host object, and Initialize builds every child renderer hidden. Update then
 * drives all of them from VengefulSparkEffect.GetSynchronizedTime relative to a given start time.
 * Nothing shows until that time arrives, and the host destroys itself 0.34 s later. Spark speeds
 * and delays come from a seeded System.Random. The material and the dot sprite are static, so
 * every instance shares them.
 */
namespace DalbeVel.MonoBehaviors
{
    public class VengefulSparkLaunchVisual : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// DrawRing sets each ring's positionCount to this value, which replaces the two points
        /// that CreateLine gave it.
        /// </summary>
        private const int RingSegments = 32;
        private const int SparkCount = 5;
        /// <summary>
        /// Length in seconds of synchronized time. Update computes t = elapsed / Duration, and the
        /// object is destroyed once t reaches 1.
        /// </summary>
        private const float Duration = 0.34f;
        private const float TravelDistance = 3.1f;

        private static readonly UnityEngine.Color CoreColor = new UnityEngine.Color(1f, 0.92f, 0.22f, 1f);
        private static readonly UnityEngine.Color GlowColor = new UnityEngine.Color(1f, 0.45f, 0.02f, 0.72f);
        private static readonly UnityEngine.Color HotColor = new UnityEngine.Color(1f, 0.98f, 0.66f, 1f);

        /// <summary>
        /// Created lazily on first use and then shared by every renderer of every instance; this
        /// class never destroys it.
        /// </summary>
        private static UnityEngine.Material sharedMaterial;
        private static UnityEngine.Sprite dotSprite;

        /// <summary>
        /// Update drops an entry as soon as its renderer has been destroyed.
        /// </summary>
        private readonly System.Collections.Generic.List<SparkParticle> sparks = new System.Collections.Generic.List<SparkParticle>();
        private UnityEngine.LineRenderer trail;
        private UnityEngine.LineRenderer glowTrail;
        private UnityEngine.LineRenderer arcTrail;
        private UnityEngine.LineRenderer launchRing;
        private UnityEngine.LineRenderer shockRing;
        private UnityEngine.SpriteRenderer traveler;
        /// <summary>
        /// start, end, direction and normal are fixed in Initialize, so every frame interpolates
        /// along the same segment.
        /// </summary>
        private UnityEngine.Vector3 start;
        private UnityEngine.Vector3 end;
        private UnityEngine.Vector3 direction;
        /// <summary>
        /// This vector lies in the XY plane at right angles to direction. Sparks and the arc trail
        /// are displaced along it.
        /// </summary>
        private UnityEngine.Vector3 normal;
        /// <summary>
        /// Elapsed seconds clamped at 0. Besides progress, it drives the arc trail's wobble.
        /// </summary>
        private float timer;
        private double startTime;
        /// <summary>
        /// The absolute value of playerScale clamped to [0.75, 2.5]. It multiplies every width,
        /// radius, offset and sprite size.
        /// </summary>
        private float visualScale;

        public static void Create(UnityEngine.Vector3 position, UnityEngine.Vector3 direction, float playerScale, int visualSeed, double visualStartTime)
        {
            // A near-zero direction (sqrMagnitude at most 0.001) falls back to +X, so normalized
            // and Cross never work on a zero vector.
            UnityEngine.Vector3 safeDirection = direction.sqrMagnitude > 0.001f ? direction.normalized : UnityEngine.Vector3.right;
            UnityEngine.GameObject host = new UnityEngine.GameObject("VengefulSparkLaunchVisual");
            VengefulSparkLaunchVisual visual = host.AddComponent<VengefulSparkLaunchVisual>();
            visual.Initialize(position, safeDirection, playerScale, visualSeed, visualStartTime);
        }

        private void Initialize(UnityEngine.Vector3 position, UnityEngine.Vector3 direction, float playerScale, int visualSeed, double visualStartTime)
        {
            // Example: position (0,0,0) with direction (1,0,0) gives start (0.25,0,0) and end
            // (3.35,0,0).
            start = position + direction * 0.25f;
            end = start + direction * TravelDistance;
            this.direction = direction;
            // For direction (1,0,0), Cross with (0,0,1) gives (0,-1,0). Sparks then spread along
            // Y.
            normal = UnityEngine.Vector3.Cross(direction, UnityEngine.Vector3.forward).normalized;
            // Example: playerScale -3 becomes 2.5, and 0.4 becomes 0.75.
            visualScale = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Abs(playerScale), 0.75f, 2.5f);
            startTime = visualStartTime;

            // The host sits at the origin, so the children's world-space line points and sprite
            // positions are not shifted by it.
            transform.position = UnityEngine.Vector3.zero;
            // Sorting orders 96–98 keep the lines beneath the sparks (100) and the traveler (101).
            glowTrail = CreateLine("GlowTrail", 0.46f * visualScale, 96);
            arcTrail = CreateLine("ArcTrail", 0.12f * visualScale, 97);
            trail = CreateLine("CoreTrail", 0.11f * visualScale, 98);
            launchRing = CreateLine("LaunchRing", 0.07f * visualScale, 98);
            launchRing.loop = true;
            // Local space lets DrawRing's origin-centred points render around start through the
            // ring's own transform.
            launchRing.useWorldSpace = false;
            launchRing.transform.position = start;
            DrawRing(launchRing, 0.28f * visualScale);
            shockRing = CreateLine("ShockRing", 0.12f * visualScale, 97);
            shockRing.loop = true;
            shockRing.useWorldSpace = false;
            shockRing.transform.position = start;
            DrawRing(shockRing, 0.12f * visualScale);

            UnityEngine.GameObject travelerObj = new UnityEngine.GameObject("Traveler");
            travelerObj.transform.SetParent(transform, false);
            traveler = travelerObj.AddComponent<UnityEngine.SpriteRenderer>();
            traveler.sprite = GetDotSprite();
            traveler.material = GetMaterial();
            traveler.color = CoreColor;
            traveler.sortingLayerName = "MostFront";
            traveler.sortingOrder = 101;
            travelerObj.transform.position = start;
            travelerObj.transform.localScale = UnityEngine.Vector3.one * 0.24f * visualScale;

            CreateSparks(visualSeed);
            // Trails collapse to a point and every renderer is hidden, so nothing appears until
            // Update reaches startTime.
            SetTrailPositions(start, start);
            SetRenderersEnabled(false);
        }

        /// <summary>
        /// Builds a two-point world-space line that tapers to a quarter of its width. It fades from
        /// GlowColor to a transparent core color; Update later overrides the colors.
        /// </summary>
        private UnityEngine.LineRenderer CreateLine(string name, float width, int sortingOrder)
        {
            UnityEngine.GameObject lineObj = new UnityEngine.GameObject(name);
            lineObj.transform.SetParent(transform, false);
            UnityEngine.LineRenderer line = lineObj.AddComponent<UnityEngine.LineRenderer>();
            line.material = GetMaterial();
            line.positionCount = 2;
            line.useWorldSpace = true;
            line.startWidth = width;
            line.endWidth = width * 0.25f;
            line.startColor = GlowColor;
            line.endColor = new UnityEngine.Color(CoreColor.r, CoreColor.g, CoreColor.b, 0f);
            line.sortingLayerName = "MostFront";
            line.sortingOrder = sortingOrder;
            return line;
        }

        private void CreateSparks(int visualSeed)
        {
            System.Random random = new System.Random(visualSeed);
            for (int i = 0; i < SparkCount; i++)
            {
                UnityEngine.GameObject sparkObj = new UnityEngine.GameObject("Spark");
                sparkObj.transform.SetParent(transform, false);
                UnityEngine.SpriteRenderer spark = sparkObj.AddComponent<UnityEngine.SpriteRenderer>();
                spark.sprite = GetDotSprite();
                spark.material = GetMaterial();
                spark.color = HotColor;
                spark.sortingLayerName = "MostFront";
                spark.sortingOrder = 100;
                // This spreads offsets evenly across ±0.34; with five sparks they are -0.34,
                // -0.17, 0, 0.17 and 0.34. SparkCount must stay above 1, or the division is by
                // zero.
                float offset = UnityEngine.Mathf.Lerp(-0.34f, 0.34f, i / (float)(SparkCount - 1));
                // Each spark draws speed first and delay second from the seeded generator.
                // Reordering these draws changes the pattern a given seed yields.
                float speed = UnityEngine.Mathf.Lerp(0.75f, 1.2f, (float)random.NextDouble());
                float delay = UnityEngine.Mathf.Lerp(0f, 0.08f, (float)random.NextDouble());
                sparks.Add(new SparkParticle(spark, normal * offset * visualScale, speed, delay));
            }
        }

        private void Update()
        {
            // Progress comes from the synchronized clock minus startTime, not from accumulated
            // frame time.
            double currentTime = VengefulSparkEffect.GetSynchronizedTime();
            double elapsedTime = currentTime - startTime;
            if (elapsedTime < 0.0)
            {
                SetRenderersEnabled(false);
                return;
            }

            // Renderers are re-enabled on every frame once the start time has passed.
            SetRenderersEnabled(true);
            timer = UnityEngine.Mathf.Max(0f, (float)elapsedTime);
            float t = UnityEngine.Mathf.Clamp01(timer / Duration);
            // Ease-out cubic. At t = 0.5 the head is 1 - 0.5³ = 0.875 of the way along.
            float eased = 1f - UnityEngine.Mathf.Pow(1f - t, 3f);
            UnityEngine.Vector3 head = UnityEngine.Vector3.Lerp(start, end, eased);
            // The tail lags 0.22 behind in eased progress. At eased 0.875 it sits at 0.655; while
            // eased is below 0.22 it stays at start.
            UnityEngine.Vector3 tail = UnityEngine.Vector3.Lerp(start, end, UnityEngine.Mathf.Clamp01(eased - 0.22f));
            SetTrailPositions(tail, head);

            float alpha = UnityEngine.Mathf.Lerp(1f, 0f, t);
            UnityEngine.Color core = new UnityEngine.Color(CoreColor.r, CoreColor.g, CoreColor.b, alpha);
            UnityEngine.Color glow = new UnityEngine.Color(GlowColor.r, GlowColor.g, GlowColor.b, alpha * 0.72f);
            UnityEngine.Color hot = new UnityEngine.Color(HotColor.r, HotColor.g, HotColor.b, alpha);
            SetLineColor(trail, core);
            SetLineColor(glowTrail, glow);
            SetLineColor(arcTrail, hot);

            if (launchRing != null)
            {
                // The launch ring finishes expanding at t ≈ 0.69 (1/1.45), and the shock ring
                // below at t ≈ 0.48 (1/2.1). After that each stays at full radius with zero alpha.
                float ringProgress = UnityEngine.Mathf.Clamp01(t * 1.45f);
                DrawRing(launchRing, UnityEngine.Mathf.Lerp(0.18f, 0.95f, ringProgress) * visualScale);
                UnityEngine.Color ringColor = new UnityEngine.Color(CoreColor.r, CoreColor.g, CoreColor.b, UnityEngine.Mathf.Lerp(0.7f, 0f, ringProgress));
                launchRing.startColor = ringColor;
                launchRing.endColor = ringColor;
                launchRing.startWidth = UnityEngine.Mathf.Lerp(0.1f, 0.02f, ringProgress) * visualScale;
                launchRing.endWidth = launchRing.startWidth;
            }
            if (shockRing != null)
            {
                float shockProgress = UnityEngine.Mathf.Clamp01(t * 2.1f);
                DrawRing(shockRing, UnityEngine.Mathf.Lerp(0.08f, 1.35f, shockProgress) * visualScale);
                UnityEngine.Color shockColor = new UnityEngine.Color(1f, 0.45f, 0.02f, UnityEngine.Mathf.Lerp(0.45f, 0f, shockProgress));
                shockRing.startColor = shockColor;
                shockRing.endColor = shockColor;
                shockRing.startWidth = UnityEngine.Mathf.Lerp(0.16f, 0.01f, shockProgress) * visualScale;
                shockRing.endWidth = shockRing.startWidth;
            }

            if (traveler != null)
            {
                traveler.transform.position = head;
                traveler.color = core;
                // The dot shrinks from 0.30 to 0.08 of visualScale as it fades.
                traveler.transform.localScale = UnityEngine.Vector3.one * UnityEngine.Mathf.Lerp(0.30f, 0.08f, t) * visualScale;
            }

            // Walking backward keeps RemoveAt from skipping the next element.
            for (int i = sparks.Count - 1; i >= 0; i--)
            {
                SparkParticle spark = sparks[i];
                if (spark.Renderer == null)
                {
                    sparks.RemoveAt(i);
                    continue;
                }

                // A spark's clock starts Delay seconds late. Before that it clamps to 0 and the
                // spark sits at start.
                float localTime = UnityEngine.Mathf.Clamp01((timer - spark.Delay) / Duration);
                // Speed above 1 makes a spark arrive early and then hold at end. At speed 1.2 it
                // arrives when localTime ≈ 0.83.
                UnityEngine.Vector3 sparkPos = UnityEngine.Vector3.Lerp(start, end, UnityEngine.Mathf.Clamp01(localTime * spark.Speed));
                // Each index shifts the sine phase by 0.21, so the sparks swing out of step. Spark
                // 0 starts on the line at localTime 0.
                float wave = UnityEngine.Mathf.Sin((localTime + i * 0.21f) * UnityEngine.Mathf.PI);
                spark.Renderer.transform.position = sparkPos + spark.Offset * wave;
                spark.Renderer.transform.localScale = UnityEngine.Vector3.one * UnityEngine.Mathf.Lerp(0.12f, 0.035f, localTime) * visualScale;
                spark.Renderer.color = new UnityEngine.Color(HotColor.r, HotColor.g, HotColor.b, UnityEngine.Mathf.Lerp(0.85f, 0f, localTime));
            }

            // Destroying the host also removes every child. A spark with delay 0.08 is only at
            // localTime ≈ 0.76 at that moment, so it still has alpha ≈ 0.2.
            if (t >= 1f)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void SetTrailPositions(UnityEngine.Vector3 tail, UnityEngine.Vector3 head)
        {
            if (trail != null)
            {
                trail.SetPosition(0, tail);
                trail.SetPosition(1, head);
            }
            if (glowTrail != null)
            {
                glowTrail.SetPosition(0, tail);
                glowTrail.SetPosition(1, head);
            }
            if (arcTrail != null)
            {
                // The arc's head oscillates along normal by up to 0.12·visualScale, using
                // sin(timer·34). Its tail is pushed 0.18·visualScale to the opposite side.
                UnityEngine.Vector3 offsetHead = head + normal * (UnityEngine.Mathf.Sin(timer * 34f) * 0.12f * visualScale);
                UnityEngine.Vector3 offsetTail = tail - normal * (0.18f * visualScale);
                arcTrail.SetPosition(0, offsetTail);
                arcTrail.SetPosition(1, offsetHead);
            }
        }

        private static void SetLineColor(UnityEngine.LineRenderer line, UnityEngine.Color color)
        {
            if (line == null)
            {
                return;
            }
            line.startColor = color;
            // Position 1, the head end, fades to transparent.
            line.endColor = new UnityEngine.Color(color.r, color.g, color.b, 0f);
        }

        private static void DrawRing(UnityEngine.LineRenderer line, float radius)
        {
            if (line == null)
            {
                return;
            }
            line.positionCount = RingSegments;
            for (int i = 0; i < RingSegments; i++)
            {
                // Points are evenly spaced in the local XY plane around the origin. loop=true
                // closes the last gap.
                float angle = i / (float)RingSegments * UnityEngine.Mathf.PI * 2f;
                line.SetPosition(i, new UnityEngine.Vector3(UnityEngine.Mathf.Cos(angle), UnityEngine.Mathf.Sin(angle), 0f) * radius);
            }
        }

        /// <summary>
        /// Update calls this on every frame, so each renderer's enabled state follows the start
        /// time.
        /// </summary>
        private void SetRenderersEnabled(bool enabled)
        {
            SetLineEnabled(trail, enabled);
            SetLineEnabled(glowTrail, enabled);
            SetLineEnabled(arcTrail, enabled);
            SetLineEnabled(launchRing, enabled);
            SetLineEnabled(shockRing, enabled);
            if (traveler != null) traveler.enabled = enabled;
            for (int i = 0; i < sparks.Count; i++)
            {
                if (sparks[i].Renderer != null) sparks[i].Renderer.enabled = enabled;
            }
        }

        private static void SetLineEnabled(UnityEngine.LineRenderer line, bool enabled)
        {
            if (line != null) line.enabled = enabled;
        }

        private static UnityEngine.Material GetMaterial()
        {
            if (sharedMaterial == null)
            {
                sharedMaterial = new UnityEngine.Material(UnityEngine.Shader.Find("Sprites/Default"));
            }
            return sharedMaterial;
        }

        /// <summary>
        /// Builds a 32×32 white dot once and caches it. Alpha is (1 - d/r)²: 1 at the centre, 0.25
        /// at 8 px out, and 0 at the edge and corners.
        /// </summary>
        private static UnityEngine.Sprite GetDotSprite()
        {
            if (dotSprite != null) return dotSprite;

            int size = 32;
            UnityEngine.Texture2D texture = new UnityEngine.Texture2D(size, size);
            UnityEngine.Color[] pixels = new UnityEngine.Color[size * size];
            UnityEngine.Vector2 center = new UnityEngine.Vector2(size * 0.5f, size * 0.5f);
            float radius = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = UnityEngine.Vector2.Distance(new UnityEngine.Vector2(x, y), center);
                    float alpha = UnityEngine.Mathf.Clamp01(1f - distance / radius);
                    pixels[y * size + x] = new UnityEngine.Color(1f, 1f, 1f, alpha * alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            // pixelsPerUnit equals size, so the sprite is one world unit wide. localScale alone
            // then sets its size, for example 0.24·visualScale for the traveler.
            dotSprite = UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0, 0, size, size), new UnityEngine.Vector2(0.5f, 0.5f), size);
            return dotSprite;
        }

        /// <summary>
        /// Holds each spark's fixed data. The fields are readonly, so Update only reads them.
        /// </summary>
        private struct SparkParticle
        {
            public readonly UnityEngine.SpriteRenderer Renderer;
            public readonly UnityEngine.Vector3 Offset;
            public readonly float Speed;
            public readonly float Delay;

            public SparkParticle(UnityEngine.SpriteRenderer renderer, UnityEngine.Vector3 offset, float speed, float delay)
            {
                Renderer = renderer;
                Offset = offset;
                Speed = speed;
                Delay = delay;
            }
        }
    }
}
