/*
 * Restyles a projectile as an orange meteor. ApplyKineticVisuals recolors the projectile and
 * attaches a fading trail, and Update repeats the recolor for the next five frames. bonusDamage is
 * a public slot for accumulated push damage that this class never reads. All trails share one
 * static material.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
namespace DalbeVel.Effects
{
    public class KineticArmorBullet : MonoBehaviour
    {
        // Accumulated push damage
        public float bonusDamage = 0f;

        private static readonly Color bulletColor = new Color(1f, 0.55f, 0.08f, 1f);
        private GameObject trailObj;
        private TrailRenderer meteorTrail;
        private bool visualsApplied = false;
        /// <summary>
        /// Counts the frames of re-coloring after ApplyKineticVisuals; the recolor stops once it
        /// reaches 5.
        /// </summary>
        private int frameCount = 0;

        // Shared material between all bullets (less draws)
        private static Material cachedMaterial;
            private void Update()
            {
                // Repeats the recolor only on the first five frames after visuals are applied, and
                // never before they are applied.
                if (!visualsApplied || frameCount >= 5) return;
                frameCount++;
                ForceApplyColor();
            }

        private static Material GetMaterial()
        {
            // Created lazily on first use and reused by every later trail.
            if (cachedMaterial == null) cachedMaterial = new Material(Shader.Find("Sprites/Default"));
            return cachedMaterial;
        }

        private void ForceApplyColor()
        {
            // Disables every SetTeamColor component in the hierarchy before painting all sprites
            // orange.
            foreach (SetTeamColor stc in GetComponentsInChildren<SetTeamColor>())
                stc.enabled = false;

            SpawnedAttack sa = GetComponent<SpawnedAttack>();
            if (sa != null) sa.SetColor(bulletColor);

            foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
                if (sr != null) sr.color = bulletColor;

            // Prevents interruption by ProjectileHit.Start()
            ProjectileHit ph = GetComponent<ProjectileHit>();
            if (ph != null) ph.projectileColor = bulletColor;
        }

        // Called from ModImpl
        public void ApplyKineticVisuals()
        {
            // This guard makes repeated calls no-ops, so only one trail is ever created per
            // bullet.
            if (visualsApplied) return;
            visualsApplied = true;
            ForceApplyColor();
            CreateMeteorTrail();
        }

        private void CreateMeteorTrail()
        {
            trailObj = new GameObject("MeteorTrail");
            trailObj.transform.SetParent(transform);
            trailObj.transform.localPosition = Vector3.zero;

            meteorTrail = trailObj.AddComponent<TrailRenderer>();
            meteorTrail.time = 0.25f;
            meteorTrail.startWidth = 0.15f;
            // A 0.25 s trail that tapers from 0.15 wide to nothing.
            meteorTrail.endWidth = 0f;
            meteorTrail.minVertexDistance = 0.05f;
            meteorTrail.material = GetMaterial();
            meteorTrail.sortingLayerName = "MostFront";
            meteorTrail.sortingOrder = 100;

            Gradient grad = new Gradient();
            grad.SetKeys(
                new GradientColorKey[]{
                new GradientColorKey(new Color(1f,    0.9f,  0.4f),  0f),    // Yellow-white center
                new GradientColorKey(new Color(1f,    0.55f, 0.08f), 0.2f),  // KA-Orange
                new GradientColorKey(new Color(0.8f,  0.2f,  0f),    0.6f),  // Orange edge
                new GradientColorKey(new Color(0.3f,  0.05f, 0f),    1f)     // Dark end
            },
                new GradientAlphaKey[]{
                new GradientAlphaKey(1f,    0f),
                new GradientAlphaKey(0.85f, 0.2f),
                new GradientAlphaKey(0.40f, 0.65f),
                new GradientAlphaKey(0f,    1f)
            }
            );
            meteorTrail.colorGradient = grad;
        }

        private void OnDestroy()
        {
            if (trailObj == null) return;
            // Detaches the trail so it survives the bullet, stops new points, and destroys it once
            // the existing points have faded: 0.25 + 0.1 = 0.35 s later, or 0.6 s if the renderer
            // is gone.
            trailObj.transform.SetParent(null);
            if (meteorTrail != null) meteorTrail.emitting = false;
            float destroyDelay = meteorTrail != null ? meteorTrail.time + 0.1f : 0.6f;
            Destroy(trailObj, destroyDelay);
        }
    }
}
