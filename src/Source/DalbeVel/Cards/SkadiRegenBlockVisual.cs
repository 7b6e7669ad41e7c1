/*
 * Draws a frozen-heart status icon by a player: a layered heart with pause bars, three
 * LineRenderer rings and frost particles, all built in code. Initialize attaches the object to the
 * parent of the player's silence indicator, at that indicator's local position, or else to the
 * player's own transform. It also builds the textures and materials kept in static fields shared
 * by all instances. Each Update restores that anchor and hides the heart while the player is dead.
 * It animates the pulse and pop scale and redraws the timer arc from the value passed to
 * SetProgress. The icon's size follows the player's size while cancelling the parent's world
 * scale.
 */
using System;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class SkadiRegenBlockVisual : MonoBehaviour
    {
        /// <summary>
        /// Side of the generated square textures in pixels, also used as pixels per unit, so each
        /// sprite is one world unit wide before scaling.
        /// </summary>
        private const int TextureSize = 64;
        /// <summary>
        /// Point count of the closed outline and glow rings, and the most segments the timer arc
        /// uses.
        /// </summary>
        private const int RingSegments = 48;
        private const float IconHeight = 0f;
        private const float IconSize = 0.58f;
        private const float RingRadius = 0.56f;
        /// <summary>
        /// Bounds for the icon's world scale after the player's size is put through a 0.72 power.
        /// </summary>
        private const float MinWorldScale = 0.62f;
        private const float MaxWorldScale = 1.85f;

        private static readonly Color DeepIce = new Color(0.005f, 0.025f, 0.045f, 0.98f);
        private static readonly Color IceCore = new Color(0.68f, 0.96f, 1f, 1f);
        private static readonly Color IceBlue = new Color(0.18f, 0.72f, 1f, 1f);
        private static readonly Color FrostWhite = new Color(0.92f, 1f, 1f, 1f);
        /// <summary>
        /// Shared by all instances and built by CreateSharedAssets.
        /// </summary>
        private static Sprite heartSprite;
        private static Sprite pauseSprite;
        private static Material lineMaterial;
        private static Material particleMaterial;

        private Player player;
        private Transform followTarget;
        /// <summary>
        /// Local position under followTarget, set again every frame.
        /// </summary>
        private Vector3 anchorLocalPosition;
        private GameObject iconRoot;
        private Transform heartTransform;
        private LineRenderer outlineRing;
        private LineRenderer glowRing;
        private LineRenderer timerRing;
        private ParticleSystem frostParticles;
        /// <summary>
        /// Extra scale set by PlayPop that decays to 0.
        /// </summary>
        private float popScale;
        /// <summary>
        /// Fraction from 0 to 1 of the timer arc to draw; starts full.
        /// </summary>
        private float progress = 1f;

        public void Initialize(Player targetPlayer)
        {
            player = targetPlayer;
            followTarget = ResolveFollowTarget(targetPlayer, out anchorLocalPosition);
            if (followTarget != null)
            {
                // With worldPositionStays false, local values are kept, so anchorLocalPosition is
                // read relative to the new parent.
                transform.SetParent(followTarget, false);
            }

            transform.localPosition = anchorLocalPosition;

            // The shared sprites and materials must exist before the icon, rings and particles use
            // them.
            CreateSharedAssets();
            CreateIcon();
            CreateTimerRing();
            CreateFrostParticles();
        }

        public void PlayPop()
        {
            // Restarts the pop, so the next frames briefly enlarge the icon by up to 35%.
            popScale = 1f;
            if (frostParticles != null)
            {
                // A burst on top of the continuous emission.
                frostParticles.Emit(14);
            }
        }

        public void SetProgress(float value)
        {
            progress = Mathf.Clamp01(value);
        }

        private void Update()
        {
            // Only the heart icon is hidden. The rings and particles are not under iconRoot, and
            // the early return just stops their per-frame animation.
            if (player == null || player.data == null || player.data.dead)
            {
                if (iconRoot != null)
                {
                    iconRoot.SetActive(false);
                }

                return;
            }

            if (iconRoot != null && !iconRoot.activeSelf)
            {
                iconRoot.SetActive(true);
            }

            // The anchor may have been destroyed, so it is resolved again from the player.
            if (followTarget == null)
            {
                followTarget = ResolveFollowTarget(player, out anchorLocalPosition);
            }

            if (followTarget != null && transform.parent != followTarget)
            {
                transform.SetParent(followTarget, false);
            }

            transform.localPosition = anchorLocalPosition;

            // Breathing pulse between 0.925 and 1.075.
            float breathe = 1f + (Mathf.Sin(Time.time * 13f) * 0.075f);
            // A pop of 1 falls to 0 in about 0.18 s at 5.5 per second.
            popScale = Mathf.MoveTowards(popScale, 0f, Time.deltaTime * 5.5f);
            // Example: adaptive scale 0.8, breathe 1 and pop 1 give 0.8 × 1.35 = 1.08.
            transform.localScale = Vector3.one * GetAdaptiveLocalScale() * (breathe + (popScale * 0.35f));

            if (heartTransform != null)
            {
                float heartGlow = 1f + (Mathf.Sin(Time.time * 9f) * 0.04f);
                heartTransform.localScale = Vector3.one * heartGlow;
                // Cancels any rotation so the heart stays upright.
                heartTransform.localRotation = Quaternion.identity;
            }

            if (outlineRing != null)
            {
                float ringPulse = 0.78f + (Mathf.Sin(Time.time * 11f) * 0.16f);
                Color outlineColor = DeepIce;
                outlineColor.a = ringPulse;
                outlineRing.startColor = outlineColor;
                outlineRing.endColor = outlineColor;
                // Width wobbles between 0.113 and 0.137.
                outlineRing.startWidth = 0.125f + (Mathf.Sin(Time.time * 18f) * 0.012f);
                outlineRing.endWidth = outlineRing.startWidth;
            }

            if (glowRing != null)
            {
                // Turning the glow ring moves its start-to-end colour gradient around the circle
                // at 145° per second.
                glowRing.transform.Rotate(Vector3.forward, Time.deltaTime * 145f);
                float ringPulse = 0.58f + (Mathf.Sin(Time.time * 10f) * 0.22f);
                Color glowColor = IceBlue;
                Color glowEnd = FrostWhite;
                glowColor.a = ringPulse;
                glowEnd.a = ringPulse * 0.45f;
                glowRing.startColor = glowColor;
                glowRing.endColor = glowEnd;
                glowRing.startWidth = 0.065f + (Mathf.Sin(Time.time * 18f) * 0.015f);
                glowRing.endWidth = glowRing.startWidth;
            }

            UpdateRing();
        }

        /// <summary>
        /// Prefers the silence indicator's parent and local position, so the icon sits where that
        /// indicator is placed. Falls back to the player's transform at its origin when there is no
        /// SilenceHandler or no codeAnim.
        /// </summary>
        private static Transform ResolveFollowTarget(Player targetPlayer, out Vector3 localPosition)
        {
            localPosition = new Vector3(0f, 0f, 0f);
            if (targetPlayer == null)
            {
                return null;
            }

            // Looks first in the player's CharacterData, then on the player object.
            SilenceHandler silenceHandler = targetPlayer.data != null ? targetPlayer.data.silenceHandler : null;
            if (silenceHandler == null)
            {
                silenceHandler = targetPlayer.GetComponent<SilenceHandler>();
            }

            if (silenceHandler != null && silenceHandler.codeAnim != null)
            {
                Transform codeTransform = silenceHandler.codeAnim.transform;
                localPosition = codeTransform.localPosition;

                // If the indicator has no parent, its local position is used under the player
                // transform instead.
                return codeTransform.parent != null ? codeTransform.parent : targetPlayer.transform;
            }

            return targetPlayer.transform;
        }

        private void CreateIcon()
        {
            iconRoot = new GameObject("Icon");
            iconRoot.transform.SetParent(transform, false);

            GameObject heartObject = new GameObject("FrozenHeart");
            heartObject.transform.SetParent(iconRoot.transform, false);
            heartTransform = heartObject.transform;

            // The five heart layers shrink from 1.64 to 0.78 of IconSize as the sorting order
            // rises, so each smaller copy draws over the larger one and the edges read as coloured
            // rims.
            CreateSprite("HeartOuterOutline", heartSprite, DeepIce, IconSize * 1.64f, 1200, heartTransform);
            CreateSprite("HeartFrostOutline", heartSprite, FrostWhite, IconSize * 1.42f, 1201, heartTransform);
            CreateSprite("HeartEdge", heartSprite, IceBlue, IconSize * 1.26f, 1202, heartTransform);
            CreateSprite("HeartCore", heartSprite, IceCore, IconSize * 1.08f, 1203, heartTransform);
            CreateSprite("HeartSheen", heartSprite, new Color(FrostWhite.r, FrostWhite.g, FrostWhite.b, 0.24f), IconSize * 0.78f, 1204, heartTransform);

            // The pause bars draw last and over the heart, as a white rim under dark bars.
            CreateSprite("PauseOuterOutline", pauseSprite, FrostWhite, IconSize * 0.86f, 1205, heartTransform);
            CreateSprite("PauseBars", pauseSprite, DeepIce, IconSize * 0.68f, 1206, heartTransform);
        }

        /// <summary>
        /// The parent defaults to iconRoot when none is given; every sprite goes on the MostFront
        /// sorting layer.
        /// </summary>
        private SpriteRenderer CreateSprite(string objectName, Sprite sprite, Color color, float size, int sortingOrder, Transform parent = null)
        {
            GameObject spriteObject = new GameObject(objectName);
            spriteObject.transform.SetParent(parent != null ? parent : iconRoot.transform, false);
            spriteObject.transform.localScale = Vector3.one * size;

            SpriteRenderer spriteRenderer = spriteObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            spriteRenderer.color = color;
            spriteRenderer.sortingLayerName = "MostFront";
            spriteRenderer.sortingOrder = sortingOrder;

            return spriteRenderer;
        }

        /// <summary>
        /// The outline (order 1196) and glow (1197) are closed 48-point circles filled once here.
        /// The timer arc (1198) gets its points from UpdateRing every frame.
        /// </summary>
        private void CreateTimerRing()
        {
            GameObject outlineObject = new GameObject("OutlineRing");
            outlineObject.transform.SetParent(transform, false);
            outlineRing = outlineObject.AddComponent<LineRenderer>();
            outlineRing.useWorldSpace = false;
            outlineRing.loop = true;
            outlineRing.positionCount = RingSegments;
            outlineRing.startWidth = 0.125f;
            outlineRing.endWidth = 0.125f;
            outlineRing.material = lineMaterial;
            outlineRing.sortingLayerName = "MostFront";
            outlineRing.sortingOrder = 1196;
            FillRing(outlineRing, RingRadius);

            GameObject glowObject = new GameObject("GlowRing");
            glowObject.transform.SetParent(transform, false);
            glowRing = glowObject.AddComponent<LineRenderer>();
            glowRing.useWorldSpace = false;
            glowRing.loop = true;
            glowRing.positionCount = RingSegments;
            glowRing.startWidth = 0.07f;
            glowRing.endWidth = 0.07f;
            glowRing.material = lineMaterial;
            glowRing.sortingLayerName = "MostFront";
            glowRing.sortingOrder = 1197;
            FillRing(glowRing, RingRadius);

            GameObject timerObject = new GameObject("TimerRing");
            timerObject.transform.SetParent(transform, false);
            timerRing = timerObject.AddComponent<LineRenderer>();
            timerRing.useWorldSpace = false;
            // An open line, since the arc covers only part of the circle.
            timerRing.loop = false;
            timerRing.startWidth = 0.05f;
            timerRing.endWidth = 0.05f;
            timerRing.material = lineMaterial;
            timerRing.sortingLayerName = "MostFront";
            timerRing.sortingOrder = 1198;
        }

        private void CreateFrostParticles()
        {
            GameObject particleObject = new GameObject("FrostParticles");
            particleObject.transform.SetParent(transform, false);
            particleObject.transform.localPosition = Vector3.zero;
            frostParticles = particleObject.AddComponent<ParticleSystem>();

            var main = frostParticles.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.55f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.25f, 0.75f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.06f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.65f, 0.95f, 1f, 0.8f), new Color(1f, 1f, 1f, 0.9f));
            // Local simulation keeps the particles moving with the icon.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.maxParticles = 40;
            // Negative gravity makes the particles drift slightly upward.
            main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.05f);

            var emission = frostParticles.emission;
            emission.enabled = true;
            // 12 per second continuously, plus the PlayPop bursts, with at most 40 alive.
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(12f);

            var shape = frostParticles.shape;
            shape.enabled = true;
            // Spawns on a circle of radius 0.62, in the outer quarter of that radius.
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.62f;
            shape.radiusThickness = 0.25f;

            var colorOverLifetime = frostParticles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            // Fades in over the first 20% of life to 0.95 alpha, then out to 0, shifting from pale
            // cyan to IceBlue.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.75f, 0.98f, 1f), 0f),
                    new GradientColorKey(IceBlue, 1f),
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.95f, 0.2f),
                    new GradientAlphaKey(0f, 1f),
                });
            colorOverLifetime.color = gradient;

            ParticleSystemRenderer particleRenderer = particleObject.GetComponent<ParticleSystemRenderer>();
            particleRenderer.sortingLayerName = "MostFront";
            // Order 1194 puts the particles behind the rings and the heart.
            particleRenderer.sortingOrder = 1194;
            particleRenderer.material = particleMaterial;
        }

        private void FillRing(LineRenderer ring, float radius)
        {
            if (ring == null)
            {
                return;
            }

            for (int index = 0; index < RingSegments; index++)
            {
                // Even spacing: index 12 of 48 is a quarter turn, at (0, radius).
                float angle = (float)index / RingSegments * Mathf.PI * 2f;
                ring.SetPosition(index, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius);
            }
        }

        /// <summary>
        /// The arc starts at the top (90°) and runs clockwise as the angle falls, covering 360° ×
        /// progress. Example: progress 0.5 gives 24 segments and 25 points from 90° to −90°, the
        /// right half. At progress 0 one segment remains, with both points at the top and alpha 0.
        /// </summary>
        private void UpdateRing()
        {
            if (timerRing == null)
            {
                return;
            }

            float clampedProgress = Mathf.Clamp01(progress);
            // CeilToInt rounds the segment count up, and Max keeps at least one segment.
            int activeSegments = Mathf.Max(1, Mathf.CeilToInt(RingSegments * clampedProgress));
            timerRing.positionCount = activeSegments + 1;

            float endAngle = 360f * clampedProgress;
            for (int index = 0; index <= activeSegments; index++)
            {
                float segmentProgress = activeSegments == 0 ? 0f : (float)index / activeSegments;
                float angle = (90f - (endAngle * segmentProgress)) * Mathf.Deg2Rad;
                timerRing.SetPosition(index, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * RingRadius);
            }

            Color start = IceBlue;
            // The arc fades out as the time runs down.
            start.a = 1f * clampedProgress;
            Color end = FrostWhite;
            end.a = 0.55f * clampedProgress;
            timerRing.startColor = start;
            timerRing.endColor = end;
        }

        /// <summary>
        /// If either sprite is missing, both are rebuilt; each material is made only when null.
        /// Both materials use the built-in Sprites/Default shader.
        /// </summary>
        private static void CreateSharedAssets()
        {
            if (heartSprite != null && pauseSprite != null)
            {
                return;
            }

            heartSprite = CreateSpriteFromTexture(CreateHeartTexture());
            pauseSprite = CreateSpriteFromTexture(CreatePauseTexture());

            if (lineMaterial == null)
            {
                lineMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            if (particleMaterial == null)
            {
                particleMaterial = new Material(Shader.Find("Sprites/Default"));
            }
        }

        private static Sprite CreateSpriteFromTexture(Texture2D texture)
        {
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            // Full 64×64 rect, pivot at the centre, 64 pixels per unit, so the sprite spans one
            // unit.
            return Sprite.Create(texture, new Rect(0f, 0f, TextureSize, TextureSize), new Vector2(0.5f, 0.5f), TextureSize);
        }

        private static Texture2D CreateHeartTexture()
        {
            // Starts fully transparent and writes only covered pixels, as white with coverage as
            // alpha, so SpriteRenderer.color tints each layer.
            Texture2D texture = CreateEmptyTexture();
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float alpha = SampleMask(x, y, IsHeartPoint);
                    if (alpha > 0f)
                    {
                        texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                }
            }

            // Uploads the SetPixel changes so the texture can be drawn.
            texture.Apply();
            return texture;
        }

        private static Texture2D CreatePauseTexture()
        {
            Texture2D texture = CreateEmptyTexture();
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float alpha = SampleMask(x, y, IsPausePoint);
                    if (alpha > 0f)
                    {
                        texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                }
            }

            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Smooths edges by testing a 3×3 grid inside the pixel at offsets 1/6, 1/2 and 5/6.
        /// Returns the covered fraction, e.g. 4 hits give 4/9 ≈ 0.44.
        /// </summary>
        private static float SampleMask(int x, int y, Func<float, float, bool> contains)
        {
            const int samples = 3;
            const float sampleOffset = 0.5f;
            float covered = 0f;

            for (int sampleY = 0; sampleY < samples; sampleY++)
            {
                for (int sampleX = 0; sampleX < samples; sampleX++)
                {
                    float px = x + (sampleX + sampleOffset) / samples;
                    float py = y + (sampleY + sampleOffset) / samples;
                    if (contains(px, py))
                    {
                        covered += 1f;
                    }
                }
            }

            return covered / (samples * samples);
        }

        /// <summary>
        /// Coordinates are centred and divided by the texture size, so the shape spans about −0.5
        /// to 0.5. The heart is two lobe circles plus a lower body of half-width 0.84 × (ny +
        /// 0.405), which comes to a point at ny = −0.405. A widening V notch between the lobes and
        /// a central strip above 0.285 are cut out.
        /// </summary>
        private static bool IsHeartPoint(float px, float py)
        {
            const float center = (TextureSize - 1f) / 2f;
            float nx = (px - center) / TextureSize;
            float ny = (py - center) / TextureSize;

            bool leftLobe = IsInsideCircle(nx, ny, -0.145f, 0.13f, 0.205f);
            bool rightLobe = IsInsideCircle(nx, ny, 0.145f, 0.13f, 0.205f);
            bool lowerMass = ny <= 0.12f && ny >= -0.405f && Mathf.Abs(nx) <= (ny + 0.405f) * 0.84f;
            bool carvedValley = ny > 0.105f && Mathf.Abs(nx) < ((ny - 0.085f) * 0.82f) + 0.012f;
            bool topRecess = ny > 0.285f && Mathf.Abs(nx) < 0.10f;

            return (leftLobe || rightLobe || lowerMass) && !carvedValley && !topRecess;
        }

        /// <summary>
        /// Two vertical capsules 5.44 px to either side of the centre, each 23.04 px tall and 5.76
        /// px wide, raised 0.96 px.
        /// </summary>
        private static bool IsPausePoint(float px, float py)
        {
            const float center = (TextureSize - 1f) / 2f;
            const float halfHeight = TextureSize * 0.18f;
            const float radius = TextureSize * 0.045f;
            const float gap = TextureSize * 0.085f;
            float leftCenterX = center - gap;
            float rightCenterX = center + gap;
            float localY = py - center - (TextureSize * 0.015f);

            return IsInsideVerticalCapsule(px - leftCenterX, localY, halfHeight, radius) ||
                IsInsideVerticalCapsule(px - rightCenterX, localY, halfHeight, radius);
        }

        private static bool IsInsideCircle(float x, float y, float cx, float cy, float radius)
        {
            float dx = x - cx;
            float dy = y - cy;
            return (dx * dx) + (dy * dy) <= radius * radius;
        }

        /// <summary>
        /// A rectangle of half-width radius between ±(halfHeight − radius), capped by circles
        /// centred at those ends, so the total height is 2 × halfHeight.
        /// </summary>
        private static bool IsInsideVerticalCapsule(float x, float y, float halfHeight, float radius)
        {
            float segment = halfHeight - radius;
            if (Mathf.Abs(y) <= segment)
            {
                return Mathf.Abs(x) <= radius;
            }

            float capCenter = y > 0f ? segment : -segment;
            float dy = y - capCenter;
            return (x * x) + (dy * dy) <= radius * radius;
        }

        /// <summary>
        /// The player's size is damped by a 0.72 power and clamped, then divided by the parent's
        /// world scale to give a world size. Example: player scale 0.65 gives 0.65^0.72 ≈ 0.73, and
        /// under a parent of world scale 2 the local scale is about 0.37.
        /// </summary>
        private float GetAdaptiveLocalScale()
        {
            float playerScale = GetPlayerVisualScale();
            float worldScale = Mathf.Clamp(Mathf.Pow(playerScale, 0.72f), MinWorldScale, MaxWorldScale);
            float parentScale = GetParentWorldScale();
            return worldScale / parentScale;
        }

        /// <summary>
        /// Uses whichever of the stats size multiplier or the transform's larger x/y scale differs
        /// more from 1, clamped to 0.35–3.5. Example: stats 0.65 and transform 1.2 give 0.65, since
        /// 0.35 &gt; 0.2.
        /// </summary>
        private float GetPlayerVisualScale()
        {
            if (player == null)
            {
                return 1f;
            }

            float scaleFromStats = player.data != null && player.data.stats != null
                ? Mathf.Abs(player.data.stats.sizeMultiplier)
                : 1f;
            float scaleFromTransform = Mathf.Max(
                Mathf.Abs(player.transform.localScale.x),
                Mathf.Abs(player.transform.localScale.y));
            float candidateScale = Mathf.Abs(scaleFromTransform - 1f) > Mathf.Abs(scaleFromStats - 1f)
                ? scaleFromTransform
                : scaleFromStats;

            return Mathf.Clamp(candidateScale, 0.35f, 3.5f);
        }

        private float GetParentWorldScale()
        {
            if (transform.parent == null)
            {
                return 1f;
            }

            Vector3 parentScale = transform.parent.lossyScale;
            // Takes the larger x or y magnitude, at least 0.05, so the division in
            // GetAdaptiveLocalScale never uses a tiny divisor.
            return Mathf.Max(0.05f, Mathf.Max(Mathf.Abs(parentScale.x), Mathf.Abs(parentScale.y)));
        }

        private static Texture2D CreateEmptyTexture()
        {
            // Every pixel is set to transparent, so the masks only need to write covered pixels.
            Texture2D texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, false);
            Color clear = new Color(0f, 0f, 0f, 0f);
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    texture.SetPixel(x, y, clear);
                }
            }

            return texture;
        }
    }
}
