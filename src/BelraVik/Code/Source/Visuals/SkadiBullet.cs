/*
 * Recolors a projectile in ice tones and attaches a pulsing line-renderer core and a world-space
 * particle frost trail to it. ApplyVisuals starts everything. While IsSkadiShot is set, Update
 * then reapplies the colors for eight frames and animates the core's width. Both new renderers use
 * one lazily created Sprites/Default material. On destroy, the trail is detached and left to fade
 * before it is removed.
 */
using UnityEngine;

namespace DalbeVel.Patches
{
    public class SkadiBullet : MonoBehaviour
    {
        /// <summary>
        /// Update does nothing until this is true. ApplyVisuals sets it.
        /// </summary>
        public bool IsSkadiShot;

        private static readonly Color IceCore = new Color(0.68f, 0.96f, 1f, 1f);
        private static readonly Color IceEdge = new Color(0.15f, 0.62f, 1f, 1f);
        /// <summary>
        /// A static field, so the material is shared by every SkadiBullet.
        /// </summary>
        private static Material sharedMaterial;
        private GameObject frostTrailObject;
        private ParticleSystem frostTrail;
        private LineRenderer iceCoreLine;
        /// <summary>
        /// How many more Update calls repeat ForceProjectileColor.
        /// </summary>
        private int forceColorFrames;

        public void ApplyVisuals()
        {
            IsSkadiShot = true;
            // The immediate call plus eight more from Update gives nine color applications in
            // total.
            forceColorFrames = 8;
            ForceProjectileColor();
            // CreateIceCore and CreateFrostTrail return early if their object already exists.
            // Calling ApplyVisuals again only recolors and resets the frame counter.
            CreateIceCore();
            CreateFrostTrail();
        }

        private void Update()
        {
            if (!IsSkadiShot)
                return;

            if (forceColorFrames > 0)
            {
                forceColorFrames--;
                ForceProjectileColor();
            }

            if (iceCoreLine != null)
            {
                // The width swings between 0.043 and 0.067 at 30 rad/s. The end width is 0.55 of
                // that, for example 0.055 gives about 0.030.
                float pulse = 0.055f + Mathf.Sin(Time.time * 30f) * 0.012f;
                iceCoreLine.startWidth = pulse;
                iceCoreLine.endWidth = pulse * 0.55f;
            }
        }

        private void ForceProjectileColor()
        {
            var projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit != null)
                projectileHit.projectileColor = IceCore;

            var spawned = GetComponent<SpawnedAttack>();
            if (spawned != null)
                spawned.SetColor(IceCore);

            // Team-color components on the projectile and its children are disabled, and nothing
            // here re-enables them.
            var teamColors = GetComponentsInChildren<SetTeamColor>();
            foreach (var teamColor in teamColors)
                if (teamColor != null)
                    teamColor.enabled = false;

            var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (var spriteRenderer in spriteRenderers)
                if (spriteRenderer != null)
                    spriteRenderer.color = IceCore;

            var trails = GetComponentsInChildren<TrailRenderer>();
            foreach (var trail in trails)
            {
                if (trail == null)
                    continue;

                trail.startColor = IceCore;
                // The trail fades from the core color to a fully transparent edge blue.
                trail.endColor = new Color(IceEdge.r, IceEdge.g, IceEdge.b, 0f);
            }

            var lines = GetComponentsInChildren<LineRenderer>();
            foreach (var line in lines)
            {
                // The ice core is skipped so it keeps its own gradient, which ends at 0.35 alpha.
                if (line == null || line == iceCoreLine)
                    continue;

                line.startColor = IceCore;
                line.endColor = IceEdge;
            }
        }

        private void CreateIceCore()
        {
            if (iceCoreLine != null)
                return;

            var coreObject = new GameObject("SkadiIceCore");
            coreObject.transform.SetParent(transform, false);

            iceCoreLine = coreObject.AddComponent<LineRenderer>();
            // Local space makes the 0.46-long segment, from x −0.18 to 0.28, move and rotate with
            // the projectile.
            iceCoreLine.useWorldSpace = false;
            iceCoreLine.positionCount = 2;
            iceCoreLine.SetPosition(0, new Vector3(-0.18f, 0f, 0f));
            iceCoreLine.SetPosition(1, new Vector3(0.28f, 0f, 0f));
            iceCoreLine.startWidth = 0.07f;
            iceCoreLine.endWidth = 0.03f;
            iceCoreLine.startColor = IceCore;
            iceCoreLine.endColor = new Color(IceEdge.r, IceEdge.g, IceEdge.b, 0.35f);
            iceCoreLine.material = GetMaterial();
            iceCoreLine.sortingLayerName = "MostFront";
            // Order 1250 draws the core just above the frost trail's 1249 on the same layer.
            iceCoreLine.sortingOrder = 1250;
        }

        private void CreateFrostTrail()
        {
            if (frostTrail != null)
                return;

            frostTrailObject = new GameObject("SkadiFrostTrail");
            frostTrailObject.transform.SetParent(transform, false);
            frostTrailObject.transform.localPosition = Vector3.zero;

            frostTrail = frostTrailObject.AddComponent<ParticleSystem>();

            var main = frostTrail.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.42f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.15f, 0.65f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.075f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.75f, 0.98f, 1f, 0.95f),
                new Color(0.25f, 0.78f, 1f, 0.7f));
            // World space leaves emitted particles where they spawned, so they form a trail behind
            // the moving projectile.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // At 55 per second with lifetimes up to 0.42 s, about 23 particles are alive at once,
            // below this cap.
            main.maxParticles = 80;
            // A small negative gravity makes particles drift slightly upward.
            main.gravityModifier = -0.03f;

            var emission = frostTrail.emission;
            emission.enabled = true;
            emission.rateOverTime = 55f;

            var shape = frostTrail.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.08f;

            var colorOverLifetime = frostTrail.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.9f, 1f, 1f), 0f),
                    new GradientColorKey(IceEdge, 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0.9f, 0f),
                    new GradientAlphaKey(0.55f, 0.45f),
                    new GradientAlphaKey(0f, 1f)
                });
            colorOverLifetime.color = gradient;

            var renderer = frostTrailObject.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 1249;
            renderer.material = GetMaterial();

            frostTrail.Play();
        }

        private static Material GetMaterial()
        {
            // Created on first use and reused after that. Shader.Find runs only once per process
            // unless the material is destroyed.
            if (sharedMaterial == null)
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));

            return sharedMaterial;
        }

        private void OnDestroy()
        {
            // Nothing to clean up if CreateFrostTrail never ran.
            if (frostTrailObject == null || frostTrail == null)
                return;

            // Detaching lets the trail outlive the projectile. Emission stops, and the object is
            // destroyed after the longest start lifetime plus 0.1 s (0.42 + 0.1 = 0.52 s), so
            // particles already in the air can finish.
            frostTrailObject.transform.SetParent(null);
            var emission = frostTrail.emission;
            emission.enabled = false;
            Destroy(frostTrailObject, frostTrail.main.startLifetime.constantMax + 0.1f);
        }
    }
}
