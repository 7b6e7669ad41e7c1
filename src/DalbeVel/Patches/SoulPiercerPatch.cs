/*
 * Replaces the game's hit handling when a bullet whose owner has SoulPiercerMono strikes a living,
 * non-blocking player, and draws a short fading streak at the hit point. The Harmony prefix on
 * ProjectileHit.RPCA_DoHit has first priority. It checks the hit, then does the damage, slow,
 * spawned objects and hit effects itself, and returns false so the original method body does not
 * run. A failed check returns true and leaves the hit to the game. SoulPierceVisual is a
 * self-destroying MonoBehaviour made per hit by Spawn; it holds two line renderers and the
 * materials it must release.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace DalbeVel.Patches
{
    /// <summary>
    /// Soul Piercer: non-blocked hits on players are handled directly,
    /// with a soul streak visual at the hit point.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    [HarmonyPriority(Priority.First)]
    public class SoulPiercerPatch
    {
        /// <summary>
        /// Soul Piercer перехватывает попадания.
        /// При попадании в неблокирующего игрока урон наносится напрямую (вызов CallTakeDamage).
        /// </summary>
        public static bool Prefix(ProjectileHit __instance,
            Vector2 hitPoint, Vector2 hitNormal, Vector2 vel,
            int viewID, int colliderID, bool wasBlocked)
        {
            // Each early return true hands the hit back to RPCA_DoHit unchanged; every failed
            // check has the same result, so their order only affects which lookups run.
            if (__instance.ownPlayer == null) return true;

            var piercer = __instance.ownPlayer.GetComponent<global::DalbeVel.Effects.SoulPiercerMono>();
            if (piercer == null) return true;

            if (wasBlocked) return true;

            if (viewID == -1) return true; // Удар в стену

            PhotonView targetView = PhotonNetwork.GetPhotonView(viewID);
            if (targetView == null) return true;

            HealthHandler targetHealth = targetView.GetComponent<HealthHandler>();
            if (targetHealth == null) return true;

            Player targetPlayer = targetHealth.GetComponent<Player>();
            if (targetPlayer == null) return true;

            if (targetPlayer.data == null || targetPlayer.data.dead) return true;
            // Dead or respawning targets fall through to the game's own handling.
            if (targetHealth.isRespawning) return true;

            // Цель блокирует — оставляем оригинальную обработку
            Block targetBlock = targetHealth.GetComponent<Block>();
            // A blocking target keeps the original path, so blocking still works against these
            // shots.
            if (targetBlock != null && targetBlock.IsBlocking())
            {
                return true;
            }

            // HitInfo is rebuilt from the RPC arguments, because the prefix gets only points and a
            // view id; it feeds the particles, the spawned objects and the RayHitEffects below.
            HitInfo hitInfo = new HitInfo { point = hitPoint, normal = hitNormal,
                collider = targetView.GetComponentInChildren<Collider2D>(),
                transform = targetView.transform,
                rigidbody = targetView.GetComponent<Rigidbody2D>()};

            // Воспроизводим логику из ProjectileHit.DoHitColliderNetwork:
            var damagableToCall = targetHealth;
            // Example: damage 55 and percentageDamage 0.1 against a target with 100 max health
            // give 55 + 10 = 65.
            float totalDamage = __instance.damage;
            
            // Вычисляем процентный урон если есть
            if (__instance.percentageDamage != 0f)
            {
                totalDamage += targetPlayer.data.maxHealth * __instance.percentageDamage;
            }

            // hasControl is a private field of ProjectileHit read by reflection on each hit; only
            // a client where it is true deals damage and adds slow, while the visuals below run
            // wherever objects may be spawned.
            bool hasControl = (bool)HarmonyLib.AccessTools.Field(typeof(ProjectileHit), "hasControl").GetValue(__instance);
            if (hasControl)
            {
                // A bullet that cannot deal damage still sends 1 before the multiplier; with
                // dealDamageMultiplierr 2, the 65 above becomes 130. transform.forward is unit
                // length, so the force vector's length equals damageAmount.
                float damageAmount = (__instance.bulletCanDealDeamage ? totalDamage : 1f) * __instance.dealDamageMultiplierr;
                Vector2 force = (Vector2)__instance.transform.forward * damageAmount;
                damagableToCall.CallTakeDamage(force, hitPoint, __instance.ownWeapon, __instance.ownPlayer, true);
                
                // Slow goes through the target's CharacterStatModifiers, and only when the bullet
                // carries a non-zero movementSlow.
                if (__instance.movementSlow != 0f)
                {
                    var stats = targetHealth.GetComponent<CharacterStatModifiers>();
                    if (stats != null) { stats.RPCA_AddSlow(__instance.movementSlow); }
                }
            }

            // Визуал и эффекты
            if (__instance.isAllowedToSpawnObjects)
            {
                // Визуальный след духа на удар
                float targetScale = Mathf.Max(1f, targetPlayer.transform.localScale.x);
                // The target scale uses only the x axis and never drops below 1, so larger targets
                // get a longer, wider streak; Initialize caps it at 3.
                SoulPierceVisual.Spawn(hitPoint, __instance.transform.forward, __instance.projectileColor, targetScale);

                // The shake points along the bullet direction, scaled by three times its shake
                // value.
                GamefeelManager.GameFeel((Vector2)__instance.transform.forward * 3f * __instance.shake);
                DynamicParticles.instance.PlayBulletHit(
                    __instance.damage, __instance.transform, hitInfo, __instance.projectileColor);

                // spawnedAttack is also private; each spawned object gets it along with the base
                // damage, not totalDamage, in array order.
                var spawnedAttack = (SpawnedAttack)AccessTools.Field(typeof(ProjectileHit), "spawnedAttack").GetValue(__instance);
                for (int o = 0; o < __instance.objectsToSpawn.Length; o++)
                {   
                    ObjectsToSpawn.SpawnObject(__instance.transform, hitInfo,
                        __instance.objectsToSpawn[o],
                        damagableToCall, __instance.team, __instance.damage, spawnedAttack, false);
                }
            }

            // Эффекты
            if (__instance.effects != null && __instance.effects.Count > 0)
            {
                // Each non-null RayHitEffect gets the rebuilt HitInfo; its HasToReturn result is
                // discarded, so no effect stops the rest.
                foreach (RayHitEffect rayHitEffect in __instance.effects)
                {
                    if (rayHitEffect != null)
                    {
                        HasToReturn _ = rayHitEffect.DoHitEffect(hitInfo);
                    }
                }
            }

            // Запрещаем дальнейшее выполнение ProjectileHit.RPCA_DoHit
            __instance.AddPlayerToHeld(damagableToCall);

            // Returning false skips the original RPCA_DoHit body, but Harmony still runs postfixes
            // on it, such as SkadiHitPatch.
            return false; // Skip original — мы уже сделали урон
        }

        /// <summary>
        /// Создает визуальный эффект "пробивания" — вспышку искр,
        /// которые затухают.
        /// </summary>
        private static void SpawnPierceParticles(Vector3 position, Vector3 direction)
        {
            var burstObj = new GameObject("SoulPierceBurst");
            burstObj.transform.position = position;
            burstObj.transform.rotation = Quaternion.LookRotation(direction);

            var ps = burstObj.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.15f, 0.4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(4f, 10f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.1f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.7f, 0.3f, 1f, 1f),  // неоново-фиолетовый
                new Color(0.9f, 0.8f, 1f, 1f)); // бело-фиолетовый
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 30;
            main.gravityModifier = 0f;
            main.loop = false;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 20, 30) });

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 20f;
            shape.radius = 0.05f;

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(new[] {
                new GradientColorKey(new Color(0.95f, 0.9f, 1f), 0f),
                new GradientColorKey(new Color(0.6f, 0.2f, 1f), 0.4f),
                new GradientColorKey(new Color(0.3f, 0f, 0.6f), 1f)
            }, new[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.5f, 0.5f),
                new GradientAlphaKey(0f, 1f)
            });
            colorOverLifetime.color = gradient;

            var renderer = burstObj.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 100;
            renderer.material = new Material(Shader.Find("Sprites/Default"));

            ps.Play();
            Object.Destroy(burstObj, 0.6f);
        }
    }

    /// <summary>
    /// Short-lived streak through a hit point: a bright core line and a wider glow line shrink and
    /// fade over Duration, then the object destroys itself and the two materials it created.
    /// </summary>
    public class SoulPierceVisual : MonoBehaviour
    {
        private static readonly Color CoreColor = new Color(0.95f, 0.9f, 1f, 1f);
        private static readonly Color SoulColor = new Color(0.65f, 0.16f, 1f, 1f);
        /// <summary>
        /// Lifetime in seconds; Update fades the lines over it and destroys the object once elapsed
        /// reaches it.
        /// </summary>
        private const float Duration = 0.42f;
        /// <summary>
        /// Unscaled streak length; the lines span 0.55 of it behind the hit point and 0.75 ahead,
        /// 1.3 times it in total.
        /// </summary>
        private const float StreakLength = 1.9f;

        private float elapsed;
        private float visualScale = 1f;
        private Vector3 center;
        private Vector3 direction;
        private LineRenderer coreLine;
        private LineRenderer glowLine;
        private Material coreMaterial;
        private Material glowMaterial;
        private float coreStartWidth;
        private float coreEndWidth;
        private float glowStartWidth;
        private float glowEndWidth;

        /// <summary>
        /// Falls back to Vector3.right when forward is near zero, since normalizing and
        /// LookRotation need a usable direction.
        /// </summary>
        public static void Spawn(Vector3 position, Vector3 forward, Color projectileColor, float targetScale)
        {
            var dir = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.right;
            var obj = new GameObject("SoulPierceVisual");
            var visual = obj.AddComponent<SoulPierceVisual>();
            visual.Initialize(position, dir, projectileColor, targetScale);
        }

        private void Initialize(Vector3 position, Vector3 dir, Color projectileColor, float targetScale)
        {
            // Clamped to 0.75..3 so very large targets do not get a huge streak; the caller in
            // this file already floors it at 1.
            visualScale = Mathf.Clamp(targetScale, 0.75f, 3f);
            center = position;
            direction = dir;
            transform.position = center;
            transform.rotation = Quaternion.LookRotation(direction);
            CreateLines(projectileColor);
        }

        private void CreateLines(Color projectileColor)
        {
            coreStartWidth = 0.13f * visualScale;
            coreEndWidth = 0.02f * visualScale;
            glowStartWidth = 0.42f * visualScale;
            glowEndWidth = 0.08f * visualScale;

            coreLine = gameObject.AddComponent<LineRenderer>();
            ConfigureLine(coreLine, coreStartWidth, coreEndWidth, CoreColor, CoreColor, 130);
            // Kept so OnDestroy can free it, because destroying the GameObject does not destroy
            // materials.
            coreMaterial = coreLine.material;

            var glowObject = new GameObject("SoulPierceGlow");
            glowObject.transform.SetParent(transform);
            glowObject.transform.localPosition = Vector3.zero;
            glowLine = glowObject.AddComponent<LineRenderer>();
            // The glow start mixes a quarter of the projectile colour into the soul colour at 0.85
            // alpha, and the glow end is fully transparent.
            Color glowStart = Color.Lerp(SoulColor, projectileColor, 0.25f);
            glowStart.a = 0.85f;
            Color glowEnd = SoulColor;
            glowEnd.a = 0f;
            ConfigureLine(glowLine, glowStartWidth, glowEndWidth, glowStart, glowEnd, 129);
            glowMaterial = glowLine.material;

            // Both lines share the same two world-space points; at scale 1 they run from 1.045
            // units behind the hit point to 1.425 ahead along the bullet direction.
            Vector3 start = center - direction * (StreakLength * 0.55f * visualScale);
            Vector3 end = center + direction * (StreakLength * 0.75f * visualScale);
            coreLine.SetPosition(0, start);
            coreLine.SetPosition(1, end);
            glowLine.SetPosition(0, start);
            glowLine.SetPosition(1, end);
        }

        /// <summary>
        /// Each line gets its own new Sprites/Default material on the MostFront layer; the core
        /// uses order 130 and the glow 129, so the core draws over the glow.
        /// </summary>
        private static void ConfigureLine(LineRenderer line, float startWidth, float endWidth,
            Color startColor, Color endColor, int sortingOrder)
        {
            line.positionCount = 2;
            line.useWorldSpace = true;
            line.startWidth = startWidth;
            line.endWidth = endWidth;
            line.startColor = startColor;
            line.endColor = endColor;
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.sortingLayerName = "MostFront";
            line.sortingOrder = sortingOrder;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // Example: 0.21 s after spawn, progress is 0.5, the core start alpha is 0.5, and its
            // start width is halfway from 0.13 to 0.02, which is 0.075 at scale 1.
            float progress = Mathf.Clamp01(elapsed / Duration);
            float lifetime = 1f - progress;

            if (coreLine != null)
            {
                Color coreStart = CoreColor;
                coreStart.a = lifetime;
                Color coreEnd = SoulColor;
                coreEnd.a = lifetime * 0.35f;
                coreLine.startColor = coreStart;
                coreLine.endColor = coreEnd;
                coreLine.startWidth = Mathf.Lerp(coreStartWidth, coreEndWidth, progress);
                coreLine.endWidth = Mathf.Lerp(coreEndWidth, 0.005f * visualScale, progress);
            }

            if (glowLine != null)
            {
                Color glowStart = SoulColor;
                glowStart.a = lifetime * 0.65f;
                Color glowEnd = SoulColor;
                glowEnd.a = 0f;
                glowLine.startColor = glowStart;
                glowLine.endColor = glowEnd;
                // The glow narrows to 0.12 and 0.02 times the scale instead of vanishing, while
                // its alpha falls to 0.
                glowLine.startWidth = Mathf.Lerp(glowStartWidth, 0.12f * visualScale, progress);
                glowLine.endWidth = Mathf.Lerp(glowEndWidth, 0.02f * visualScale, progress);
            }

            // Destruction is checked after the colours are set, so every line has already reached
            // zero alpha when the object goes.
            if (elapsed >= Duration)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Both materials are destroyed here because they are not freed with their GameObject; the
        /// child glow object goes with its parent.
        /// </summary>
        private void OnDestroy()
        {
            if (coreMaterial != null)
            {
                Destroy(coreMaterial);
            }

            if (glowMaterial != null)
            {
                Destroy(glowMaterial);
            }
        }
    }
}
