/*
 * Turns a projectile red and attaches three child particle systems to it: a faint glow at its
 * centre, small specks circling it, and blood drops left behind in world space. ApplyBloodyVisuals
 * does this once per component. It recolors the projectile's sprites, trails and related
 * components, then builds the three systems, all of which share one static Sprites/Default
 * material. When isExecutionerShot is set, Update repeats the recolor for a few frames. On
 * destruction each particle object is unparented and its emission is stopped. It is then destroyed
 * after its longest particle lifetime, so particles already emitted can finish.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    /// <summary>
    /// MonoBehaviour для Executioner выстрелов - красный цвет и кровавые частицы
    /// </summary>
    public class ExecutionerBullet : MonoBehaviour
    {
        /// <summary>
        /// Only gates the repeated recoloring in Update; ApplyBloodyVisuals builds the visuals
        /// whether or not this is set.
        /// </summary>
        public bool isExecutionerShot = false;
        /// <summary>
        /// Set once by ApplyBloodyVisuals; it blocks a second build of the particle systems and
        /// lets Update start its recolor passes.
        /// </summary>
        private bool visualsApplied = false;

        /// <summary>
        /// Handles kept so OnDestroy can detach each system; they stay null if ApplyBloodyVisuals
        /// never ran, and DetachAndFade then skips them.
        /// </summary>
        private GameObject bloodDropsObj = null;
        private GameObject deathGlowObj = null;
        private GameObject orbitsObj = null;
        private ParticleSystem bloodDrops = null;
        private ParticleSystem deathGlow = null;
        private ParticleSystem orbits = null;

        /// <summary>
        /// Palette; colorOverLifetime multiplies these start colors, so the glow's 0.45 alpha is
        /// further scaled by its alpha gradient (about 0.18 to 0.23 on screen).
        /// </summary>
        private static readonly Color bulletColor = new Color(1f, 0f, 0f, 1f);
        private static readonly Color bloodBright = new Color(1f, 0.1f, 0.1f, 1f);
        private static readonly Color bloodMid = new Color(0.8f, 0f, 0f, 1f);
        private static readonly Color bloodDark = new Color(0.3f, 0f, 0f, 1f);
        private static readonly Color glowColor = new Color(1f, 0.2f, 0.2f, 0.45f);
        private static readonly Color deathBlack = new Color(0.2f, 0f, 0f, 0.9f);

        /// <summary>
        /// One material shared by every instance and every particle system of this class, created
        /// on first request.
        /// </summary>
        private static Material? cachedMaterial = null;
        /// <summary>
        /// Counts the extra recolor passes Update has made; it stops at 5.
        /// </summary>
        private int frameCount = 0;

        private void Update()
        {
            // For the first five Update calls after visuals are applied, the colors are forced
            // again; after that frameCount stays at 5 and Update does nothing. Counting starts
            // only once both flags are true.
            if (isExecutionerShot && visualsApplied)
            {
                if (frameCount < 5)
                {
                    frameCount++;
                    ForceApplyColor();
                }
            }
        }

        private static Material GetMaterial()
        {
            if (cachedMaterial == null)
            {
                cachedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            return cachedMaterial;
        }

        private void ForceApplyColor()
        {
            // SetTeamColor components in children are switched off before recoloring, and nothing
            // in this class switches them back on.
            SetTeamColor[] teamColors = GetComponentsInChildren<SetTeamColor>();
            foreach (SetTeamColor tc in teamColors)
            {
                tc.enabled = false;
            }

            // SpawnedAttack and ProjectileHit are looked up on this object only, not on children,
            // and each is skipped when absent.
            SpawnedAttack? spawnedAttack = GetComponent<SpawnedAttack>();
            if (spawnedAttack != null)
            {
                spawnedAttack.SetColor(bulletColor);
            }

            SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer sr in spriteRenderers)
            {
                if (sr != null)
                {
                    sr.color = bulletColor;
                }
            }

            TrailRenderer[] trailRenderers = GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer tr in trailRenderers)
            {
                if (tr != null)
                {
                    tr.startColor = bulletColor;
                    // The trail runs from opaque red at its head to fully transparent red at its
                    // tail.
                    tr.endColor = new Color(bulletColor.r, bulletColor.g, bulletColor.b, 0f);
                }
            }

            ProjectileHit? projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit != null)
            {
                projectileHit.projectileColor = bulletColor;
            }
        }

        public void ApplyBloodyVisuals()
        {
            // Later calls return here at once, so each bullet gets at most one set of particle
            // systems.
            if (visualsApplied) return;
            visualsApplied = true;

            // The recolor runs before the particle systems are built, so the first frame already
            // shows red.
            ForceApplyColor();
            CreateDeathGlow();
            CreateOrbits();
            CreateBloodDrops();
        }

        /// <summary>
        /// The shape module is disabled, so particles spawn at the local origin; zero speed and
        /// local simulation keep them on the bullet. At 15 per second and a 0.1 s life, about 1.5
        /// are alive at a time, under the cap of 2.
        /// </summary>
        private void CreateDeathGlow()
        {
            deathGlowObj = new GameObject("DeathGlow");
            deathGlowObj.transform.SetParent(transform);
            deathGlowObj.transform.localPosition = Vector3.zero;

            deathGlow = deathGlowObj.AddComponent<ParticleSystem>();
            ParticleSystem ps = deathGlow;

            var main = ps.main;
            main.startLifetime = 0.1f;
            main.startSpeed = 0f;
            main.startSize = 0.25f;
            main.startColor = glowColor;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.maxParticles = 2;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 15;

            var shape = ps.shape;
            shape.enabled = false;

            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Size goes 0.8 → 1 at mid-life → 0.7, multiplied by the 0.25 start size: 0.2, 0.25,
            // 0.175.
            AnimationCurve sizeCurve = new AnimationCurve();
            sizeCurve.AddKey(0, 0.8f);
            sizeCurve.AddKey(0.5f, 1f);
            sizeCurve.AddKey(1, 0.7f);
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(glowColor, 0f),
                    new GradientColorKey(glowColor, 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.4f, 0f),
                    new GradientAlphaKey(0.5f, 0.5f),
                    new GradientAlphaKey(0.3f, 1f)
                }
            );
            colorOverLifetime.color = gradient;

            ParticleSystemRenderer renderer = deathGlowObj.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront";
            // Order 98 draws the glow behind the blood drops (100) and the orbits (101) on the
            // same sorting layer.
            renderer.sortingOrder = 98;
            renderer.material = GetMaterial();

            ps.Play();
        }

        /// <summary>
        /// Specks spawn on the rim of a 0.12 circle, because radiusThickness 0 means edge only.
        /// Orbital Z velocity of 10–15 then spins them around the bullet. About 12 × 0.3 = 3.6 are
        /// alive at a time, capped at 6.
        /// </summary>
        private void CreateOrbits()
        {
            orbitsObj = new GameObject("DeathOrbits");
            orbitsObj.transform.SetParent(transform);
            orbitsObj.transform.localPosition = Vector3.zero;

            orbits = orbitsObj.AddComponent<ParticleSystem>();
            ParticleSystem ps = orbits;

            var main = ps.main;
            main.startLifetime = 0.3f;
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.05f);
            // Each speck starts at a random color between bright red and near-black, then the
            // gradient below fades it to black and transparent.
            main.startColor = new ParticleSystem.MinMaxGradient(bloodBright, deathBlack);
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.maxParticles = 6;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 12;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.12f;
            shape.radiusThickness = 0f;

            var velocityOverLifetime = ps.velocityOverLifetime;
            velocityOverLifetime.enabled = true;
            velocityOverLifetime.orbitalZ = new ParticleSystem.MinMaxCurve(10f, 15f);

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(bloodBright, 0f),
                    new GradientColorKey(deathBlack, 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.6f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = gradient;

            ParticleSystemRenderer renderer = orbitsObj.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 101;
            renderer.material = GetMaterial();

            ps.Play();
        }

        /// <summary>
        /// World simulation space leaves drops where they were emitted while the bullet moves on.
        /// The cap of 455 equals 130 per second × the 3.5 s longest lifetime, so the full emission
        /// rate never hits the limit.
        /// </summary>
        private void CreateBloodDrops()
        {
            bloodDropsObj = new GameObject("BloodDrops");
            bloodDropsObj.transform.SetParent(transform);
            bloodDropsObj.transform.localPosition = Vector3.zero;

            bloodDrops = bloodDropsObj.AddComponent<ParticleSystem>();
            ParticleSystem ps = bloodDrops;

            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(2f, 3.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.14f);
            main.startColor = new ParticleSystem.MinMaxGradient(bloodBright, bloodMid);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 455;
            main.gravityModifier = 0.067f;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 130;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.08f;

            var velocityOverLifetime = ps.velocityOverLifetime;
            velocityOverLifetime.enabled = true;
            // The speed modifier slows each drop over its life: one launched at 1.2 moves at 0.6
            // by 30% of its life, 0.24 by 60%, and 0 at the end.
            AnimationCurve speedCurve = new AnimationCurve();
            speedCurve.AddKey(0, 1f);
            speedCurve.AddKey(0.3f, 0.5f);
            speedCurve.AddKey(0.6f, 0.2f);
            speedCurve.AddKey(1, 0f);
            velocityOverLifetime.speedModifier = new ParticleSystem.MinMaxCurve(1f, speedCurve);

            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Size peaks early (0.8 → 1 at 15%) and then shrinks to nothing, so a 0.14 drop ends
            // at 0.
            AnimationCurve sizeCurve = new AnimationCurve();
            sizeCurve.AddKey(0, 0.8f);
            sizeCurve.AddKey(0.15f, 1f);
            sizeCurve.AddKey(0.5f, 0.6f);
            sizeCurve.AddKey(1, 0f);
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            // Color darkens from bright red to near black while alpha falls from 1 to 0, so drops
            // fade out as they stop.
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(bloodBright, 0f),
                    new GradientColorKey(bloodMid, 0.3f),
                    new GradientColorKey(bloodDark, 0.6f),
                    new GradientColorKey(new Color(0.1f, 0f, 0f), 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.8f, 0.3f),
                    new GradientAlphaKey(0.4f, 0.7f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = gradient;

            ParticleSystemRenderer renderer = bloodDropsObj.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 100;
            renderer.material = GetMaterial();

            ps.Play();
        }

        /// <summary>
        /// Children are destroyed with this GameObject, so each system is handed to DetachAndFade
        /// to outlive the bullet.
        /// </summary>
        private void OnDestroy()
        {
            DetachAndFade(deathGlowObj, deathGlow);
            DetachAndFade(orbitsObj, orbits);
            DetachAndFade(bloodDropsObj, bloodDrops);
        }

        private void DetachAndFade(GameObject? obj, ParticleSystem? ps)
        {
            // Both are null when ApplyBloodyVisuals never ran.
            if (obj == null || ps == null) return;
            // Unparenting keeps the object alive when the bullet goes, and turning emission off
            // stops new particles.
            obj.transform.SetParent(null);

            var emission = ps.emission;
            emission.enabled = false;

            // The delay is the largest start lifetime plus 0.1 s: 3.6 s for blood drops, 0.4 s for
            // orbits and 0.2 s for the glow. By then the last emitted particle has expired.
            UnityEngine.Object.Destroy(obj, ps.main.startLifetime.constantMax + 0.1f);
        }
    }
}
