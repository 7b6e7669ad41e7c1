/*
 * Draws a short-lived strike at a ground position. A three-layer beam drops from a sky point to
 * the ground, then a flash ring and a shock ring expand while a particle burst fires, and a
 * separate afterglow object follows. Callers use the static Create methods, which set radius,
 * color and delay on a new object before Start runs, because Start builds its renderers and
 * particles from those fields. The impact effect spawns the afterglow in its Start and passes the
 * travel time as the delay, so the afterglow and embers begin when the beam lands. Each object
 * counts its own elapsed time and destroys itself when that time runs out.
 */
using UnityEngine;

namespace DalbeVel.MonoBehaviors
{
    public class SunStrikeImpactEffect : MonoBehaviour
    {
        /// <summary>
        /// Seconds the beam takes to reach the ground. The same value sets the particle start delay
        /// and the afterglow delay, so changing it shifts all three together.
        /// </summary>
        private const float TravelDuration = 0.16f;
        /// <summary>
        /// End of the beam fade. It must stay above TravelDuration because the fade divides by
        /// their difference, which is 0.38s here.
        /// </summary>
        private const float TotalDuration = 0.54f;

        private LineRenderer coreBeam;
        private LineRenderer glowBeam;
        private LineRenderer heatBeam;
        private LineRenderer ring;
        private LineRenderer shockRing;
        private float radius;
        private float elapsed;
        private Color color;

        /// <summary>
        /// AddComponent does not call Start at once; Start runs before the first Update. That is
        /// why the radius and color assigned here are already set when Start builds the visuals.
        /// </summary>
        public static void Create(Vector3 position, float radius, Color color)
        {
            GameObject obj = new GameObject("SunStrike_Impact");
            obj.transform.position = position;
            SunStrikeImpactEffect effect = obj.AddComponent<SunStrikeImpactEffect>();
            effect.radius = radius;
            effect.color = color;
        }

        private void Start()
        {
            glowBeam = SunStrikeVisualUtil.CreateWorldLine(transform, "SunStrike_GlowBeam", 2, 2.25f, 59);
            glowBeam.startWidth = 2.25f;
            glowBeam.endWidth = 1.35f;

            heatBeam = SunStrikeVisualUtil.CreateWorldLine(transform, "SunStrike_HeatBeam", 2, 1.25f, 60);
            heatBeam.startWidth = 1.25f;
            heatBeam.endWidth = 0.7f;

            coreBeam = SunStrikeVisualUtil.CreateWorldLine(transform, "SunStrike_CoreBeam", 2, 0.7f, 61);
            coreBeam.startWidth = 0.7f;
            coreBeam.endWidth = 0.32f;

            ring = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_ImpactRing", 80, 0.22f, 58);
            shockRing = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_ShockRing", 96, 0.16f, 57);
            CreateImpactParticles();
            // The afterglow is a separate, unparented object. It keeps running after this one is
            // destroyed at 0.54s, and its 1s fade ends 1.16s after creation.
            SunStrikeAfterglowEffect.Create(transform.position, radius, color, TravelDuration);
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            Vector3 sky = SunStrikeVisualUtil.GetSkyPoint(transform.position, 9f);
            Vector3 ground = transform.position;
            // The descent uses traveling, which goes from 0 to 1 over the first 0.16s; the fade
            // then runs from 0.16s to 0.54s. For example, at 0.08s traveling is 0.5 and travelEase
            // is 0.875.
            float traveling = Mathf.Clamp01(elapsed / TravelDuration);
            float travelEase = EaseOut(traveling);
            float fade = Mathf.Clamp01((elapsed - TravelDuration) / (TotalDuration - TravelDuration));
            float fadeEase = EaseIn(fade);

            Vector3 start;
            Vector3 end;
            if (elapsed < TravelDuration)
            {
                // The tail trails the head by 0.24 of the eased path and stays at the sky point
                // until the head passes 0.24. At 0.08s the head sits 0.875 of the way down and the
                // tail 0.635.
                start = Vector3.Lerp(sky, ground, Mathf.Clamp01(travelEase - 0.24f));
                end = Vector3.Lerp(sky, ground, travelEase);
            }
            else
            {
                // After landing, the head is pinned to the ground and the tail follows a cubic
                // ease-in. The beam shortens slowly at first, then collapses to zero length at
                // 0.54s.
                start = Vector3.Lerp(sky, ground, fadeEase);
                end = ground;
            }

            float beamAlpha = elapsed < TravelDuration ? Mathf.Lerp(0.2f, 1f, traveling) : Mathf.SmoothStep(1f, 0f, fade);
            // Progress restarts at 0 on landing. The widths therefore narrow during the descent,
            // jump back to full width at impact, and narrow again while the beam fades.
            float progress = elapsed < TravelDuration ? traveling : fade;
            SetBeam(glowBeam, start, end,
                new Color(1f, 0.82f, 0.1f, beamAlpha * 0.32f),
                new Color(1f, 0.35f, 0.04f, beamAlpha * 0.46f),
                Mathf.Lerp(2.25f, 0.55f, progress),
                Mathf.Lerp(1.35f, 0.2f, progress));
            SetBeam(heatBeam, start, end,
                new Color(1f, 0.5f, 0.04f, beamAlpha * 0.8f),
                new Color(1f, 0.16f, 0.02f, beamAlpha * 0.6f),
                Mathf.Lerp(1.25f, 0.22f, progress),
                Mathf.Lerp(0.7f, 0.08f, progress));
            SetBeam(coreBeam, start, end,
                new Color(1f, 1f, 0.86f, beamAlpha),
                new Color(1f, 0.92f, 0.38f, beamAlpha * 0.9f),
                Mathf.Lerp(0.7f, 0.12f, progress),
                Mathf.Lerp(0.32f, 0.04f, progress));

            // Impact is 0 until landing and reaches 1 at 0.32s later, which is 0.48s in total, so
            // the rings finish before the object is destroyed. Before landing the alpha is 0, so
            // the rings are drawn at their start size but invisible.
            float impact = Mathf.Clamp01((elapsed - TravelDuration) / 0.32f);
            float alpha = impact <= 0f ? 0f : Mathf.SmoothStep(1f, 0f, impact);
            DrawRing(Mathf.Lerp(0.25f, radius, EaseOut(impact)));
            ring.startColor = new Color(1f, 0.9f, 0.25f, alpha);
            // The ring's far color comes from the caller's color, with green scaled by 0.7 and
            // blue by 0.2.
            ring.endColor = new Color(color.r, color.g * 0.7f, color.b * 0.2f, alpha * 0.7f);
            ring.endWidth = ring.startWidth = Mathf.Lerp(0.32f, 0.02f, impact);
            // The shock ring grows past the strike radius. With a radius of 2 it expands from 0.3
            // to 2.56.
            SunStrikeVisualUtil.DrawRing(shockRing, Mathf.Lerp(radius * 0.15f, radius * 1.28f, EaseOut(impact)), 0f, 0f);
            shockRing.startColor = new Color(1f, 0.58f, 0.04f, alpha * 0.7f);
            shockRing.endColor = new Color(1f, 0.18f, 0.02f, alpha * 0.35f);
            shockRing.endWidth = shockRing.startWidth = Mathf.Lerp(0.24f, 0.015f, impact);

            if (elapsed >= TotalDuration) Destroy(gameObject);
        }

        /// <summary>
        /// Writes only indices 0 and 1, matching the two-point lines created in Start.
        /// </summary>
        private void SetBeam(LineRenderer beam, Vector3 start, Vector3 end, Color startColor, Color endColor, float startWidth, float endWidth)
        {
            if (beam == null) return;
            beam.SetPosition(0, start);
            beam.SetPosition(1, end);
            beam.startColor = startColor;
            beam.endColor = endColor;
            beam.startWidth = startWidth;
            beam.endWidth = endWidth;
        }

        private void DrawRing(float drawRadius)
        {
            SunStrikeVisualUtil.DrawRing(ring, drawRadius, 0f, 0f);
        }

        /// <summary>
        /// Sets up one non-looping burst of 42 to 62 particles. The start delay of TravelDuration
        /// makes the burst fire as the beam lands. World simulation space keeps the particles from
        /// moving with the transform, and their start speed scales with radius.
        /// </summary>
        private void CreateImpactParticles()
        {
            GameObject obj = new GameObject("SunStrike_ImpactParticles");
            obj.transform.SetParent(transform, false);
            ParticleSystem particles = obj.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.loop = false;
            main.startDelay = TravelDuration;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.42f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(radius * 1.4f, radius * 3.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.035f, 0.12f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.86f, 0.15f, 1f), new Color(1f, 0.22f, 0.02f, 0.65f));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 90;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 42, 62) });
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.2f;
            // AddComponent<ParticleSystem> also adds a ParticleSystemRenderer, which is why this
            // GetComponent finds one.
            ParticleSystemRenderer renderer = obj.GetComponent<ParticleSystemRenderer>();
            renderer.material = SunStrikeVisualUtil.Material;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 62;
            particles.Play();
        }

        /// <summary>
        /// Cubic ease-out: fast start, slow finish. For example, 0.5 maps to 0.875, while EaseIn
        /// maps 0.5 to 0.125.
        /// </summary>
        private static float EaseOut(float t)
        {
            return 1f - Mathf.Pow(1f - t, 3f);
        }

        private static float EaseIn(float t)
        {
            return t * t * t;
        }
    }

    /// <summary>
    /// Shows fading ember and heat rings plus drifting embers once a delay has passed. The delay is
    /// set by Create.
    /// </summary>
    public class SunStrikeAfterglowEffect : MonoBehaviour
    {
        /// <summary>
        /// Seconds the fade lasts, counted from the end of the delay rather than from creation.
        /// </summary>
        private const float Duration = 1f;

        private LineRenderer emberRing;
        private LineRenderer heatRing;
        private float radius;
        private float delay;
        private float elapsed;
        private Color color;

        public static void Create(Vector3 position, float radius, Color color, float delay)
        {
            GameObject obj = new GameObject("SunStrike_Afterglow");
            obj.transform.position = position;
            SunStrikeAfterglowEffect effect = obj.AddComponent<SunStrikeAfterglowEffect>();
            effect.radius = radius;
            effect.color = color;
            effect.delay = delay;
        }

        private void Start()
        {
            emberRing = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_AfterglowEmber", 96, 0.1f, 52);
            heatRing = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_AfterglowHeat", 80, 0.045f, 51);
            CreateEmbers();
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            if (elapsed < delay)
            {
                // Hides the rings while waiting so they do not appear before drawing starts. Start
                // has already created them by the first Update.
                SetVisible(false);
                return;
            }

            SetVisible(true);
            float progress = Mathf.Clamp01((elapsed - delay) / Duration);
            float fade = Mathf.SmoothStep(1f, 0f, progress);
            // Adds a 2.5% size wobble driven by global Time.time, so its phase does not depend on
            // when the effect was created.
            float pulse = 1f + Mathf.Sin(Time.time * 10f) * 0.025f;
            // The ember ring widens from 0.72 to 0.98 of the radius as it fades, and the heat ring
            // below from 0.35 to 0.82.
            SunStrikeVisualUtil.DrawRing(emberRing, Mathf.Lerp(radius * 0.72f, radius * 0.98f, progress) * pulse, Time.time * 0.25f, 10f);
            emberRing.startColor = new Color(1f, 0.55f, 0.08f, fade * 0.62f);
            emberRing.endColor = new Color(color.r, color.g * 0.75f, color.b * 0.25f, fade * 0.42f);
            emberRing.endWidth = emberRing.startWidth = Mathf.Lerp(0.11f, 0.018f, progress);

            SunStrikeVisualUtil.DrawRing(heatRing, Mathf.Lerp(radius * 0.35f, radius * 0.82f, progress), -Time.time * 0.38f, 0f);
            heatRing.startColor = new Color(1f, 0.82f, 0.18f, fade * 0.28f);
            heatRing.endColor = new Color(1f, 0.22f, 0.02f, fade * 0.18f);
            heatRing.endWidth = heatRing.startWidth = Mathf.Lerp(0.055f, 0.012f, progress);

            // Progress reaches 1 at delay plus Duration; destroying the object also removes the
            // parented rings and embers.
            if (progress >= 1f) Destroy(gameObject);
        }

        private void SetVisible(bool visible)
        {
            if (emberRing != null) emberRing.enabled = visible;
            if (heatRing != null) heatRing.enabled = visible;
        }

        private void CreateEmbers()
        {
            GameObject obj = new GameObject("SunStrike_AfterglowEmbers");
            obj.transform.SetParent(transform, false);
            ParticleSystem particles = obj.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.loop = false;
            // The embers wait for the same delay as the rings. They burst 18 to 28 particles over
            // a circle of 0.55 times the radius, capped at 45.
            main.startDelay = delay;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 1.15f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.08f, 0.65f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.08f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.62f, 0.1f, 0.75f), new Color(1f, 0.16f, 0.02f, 0.32f));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 45;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 18, 28) });
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius * 0.55f;
            ParticleSystemRenderer renderer = obj.GetComponent<ParticleSystemRenderer>();
            renderer.material = SunStrikeVisualUtil.Material;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 53;
            particles.Play();
        }
    }
}
