/*
 * Cancels knockback, silence and damage effects for players who carry certain effect components,
 * and adds the Kamikaze, Kinetic Armor and LifeBet card behaviour through Harmony patches on game
 * methods. Knockback prefixes ask AntiKnockbackHelper whether to skip the original. That helper
 * lets pushes from the out-of-bounds handler through, so the arena boundary still works. Both
 * death patches run KamikazeHelper, which spawns a short-lived object that damages and pushes
 * nearby enemies. Kinetic Armor stores damage taken on the owner's client, spends it on the next
 * main-gun bullet, sends the amount over the network, and adds it as extra damage on that bullet's
 * first hit.
 */
using System.Diagnostics;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using DalbeVel.Effects;

namespace DalbeVel.Patches
{
    /// <summary>
    /// Вспомогательный класс — определяет OOB-вызовы через стек вызовов
    /// </summary>
    internal static class AntiKnockbackHelper
    {
        /// <summary>
        /// Shared by every player, so the cooldown limits how often any player can show the resist
        /// effect, not how often each one can.
        /// </summary>
        private static float lastEffectTime = 0f;
        private const float EFFECT_COOLDOWN = 0.15f;
        public static bool IsCalledFromOutOfBounds()
        {
            // While OutOfBoundsHandler.LateUpdate runs, the frame flag answers at once and the
            // stack walk below is skipped.
            if (OobImmunityState.IsOobFrame) return true;
            var stackTrace = new StackTrace();
            var frames = stackTrace.GetFrames();
            if (frames == null) return false;

            // Walks every frame of the current call stack and matches the declaring type's short
            // name. This catches calls that start from any OutOfBoundsHandler method, not only
            // from LateUpdate.
            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                if (method?.DeclaringType?.Name == "OutOfBoundsHandler") return true;
            }
            return false;
        }

        public static void PlayResistEffects(Player player)
        {
            // Example: effects requested at Time.time 1.00 and 1.10 play only once. A request at
            // 1.16 plays again, because 0.16 is not below 0.15.
            if (Time.time - lastEffectTime < EFFECT_COOLDOWN)
                return;

            lastEffectTime = Time.time;
            ShieldEffect.PlayShieldEffect(player, SHIELD_COLOR, 0.8f, 0.8f);
        }

        /// <summary>
        /// Knockback is blocked only when the player exists, carries AntiKnockbackMono, and the
        /// force does not come from the out-of-bounds handler.
        /// </summary>
        public static bool ShouldBlockKnockback(Player player)
        {
            if (player == null) return false;
            if (player.gameObject.GetComponent<AntiKnockbackMono>() == null) return false;
            if (IsCalledFromOutOfBounds()) return false;
            return true;
        }

        // Оранжевый щит при успешном резисте отталкивания (не ярко-оранжевый)
        private static readonly Color SHIELD_COLOR = new Color(0.9f, 0.5f, 0.2f, 1.0f);
    }

    /// <summary>
    /// Returning false from the prefix skips TakeForce, so the force never reaches the player.
    /// Returning true lets the original run unchanged.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "TakeForce")]
    public class AntiKnockbackPatch_TakeForce
    {
        public static bool Prefix(HealthHandler __instance, ref Vector2 force)
        {
            Player player = __instance.GetComponent<Player>();
            if (!AntiKnockbackHelper.ShouldBlockKnockback(player)) return true;

            AntiKnockbackHelper.PlayResistEffects(player);
            return false;
        }
    }

    /// <summary>
    /// The same check guards the networked RPC path, so force that arrives from another client is
    /// cancelled as well.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "RPCA_SendTakeForce")]
    public class AntiKnockbackPatch_RPCA
    {
        public static bool Prefix(HealthHandler __instance, Vector2 force)
        {
            Player player = __instance.GetComponent<Player>();
            if (!AntiKnockbackHelper.ShouldBlockKnockback(player)) return true;

            AntiKnockbackHelper.PlayResistEffects(player);
            return false;
        }
    }
    
    /// <summary>
    /// Any incoming silence is dropped for a player holding AntiSilenceMono. This class keeps its
    /// own cooldown, separate from the knockback effect's.
    /// </summary>
    [HarmonyPatch(typeof(SilenceHandler), "RPCA_AddSilence")]
    public class AntiSilencePatch
    {
        private static float lastEffectTime = 0f;
        private const float EFFECT_COOLDOWN = 0.15f;
        /// <summary>
        /// __0 binds by position to the first argument of RPCA_AddSilence. The value is not read,
        /// so every duration is blocked the same way.
        /// </summary>
        public static bool Prefix(SilenceHandler __instance, float __0)
        {
            Player player = __instance.GetComponent<Player>();
            if (player != null && player.GetComponent<AntiSilenceMono>() != null)
            {
                PlayResistEffect(player);
                return false;
            }
            return true;
        }
        
        private static void PlayResistEffect(Player player)
        {
            if (Time.time - lastEffectTime < EFFECT_COOLDOWN)
                return;

            lastEffectTime = Time.time;
            Color shieldColor = new Color(0.6f, 0.6f, 1.0f, 1.0f);
            ShieldEffect.PlayShieldEffect(player, shieldColor, 1.0f, 0.8f);
        }
    }


    // ==================== КЛАССЫ ДЛЯ КАМИКАДЗЕ ====================

    /// <summary>
    /// Патч для обычной смерти (RPCA_Die)
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die")]
    public class DeathPatchNormal
    {
        /// <summary>
        /// Runs after both the normal and the Phoenix death RPC. Each call that finds a card named
        /// exactly Kamikaze spawns its own explosion object.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(HealthHandler __instance)
        {
            KamikazeHelper.ProcessKamikaze(__instance);
        }
    }

    /// <summary>
    /// Патч для смерти через Phoenix (RPCA_Die_Phoenix)
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    public class DeathPatchPhoenix
    {
        [HarmonyPostfix]
        public static void Postfix(HealthHandler __instance)
        {
            KamikazeHelper.ProcessKamikaze(__instance);
        }
    }

    /// <summary>
    /// Вспомогательный класс для обработки Kamikaze
    /// </summary>
    public static class KamikazeHelper
    {
        public static void ProcessKamikaze(HealthHandler healthHandler)
        {
            Player player = healthHandler.GetComponent<Player>();
            if (player == null) return;
            
            // Matches on the card's display name string, so a renamed card would not trigger the
            // explosion.
            bool hasKamikaze = player.data.currentCards.Any(card => card.cardName == "Kamikaze");
            if (hasKamikaze)
            {
                // Creates a separate object at the death position, so the explosion does not
                // depend on the dead player's object staying active.
                GameObject kamikazeObj = new GameObject("KamikazeOnDeath");
                kamikazeObj.transform.position = player.transform.position;
                KamikazeOnDeathComponent kamikazeComp = kamikazeObj.AddComponent<KamikazeOnDeathComponent>();
                kamikazeComp.SourcePlayer = player;
                kamikazeComp.MaxDistance = 15f;
            }
        }
    }

    /// <summary>
    /// Компонент для урона при смерти с Kamikaze
    /// </summary>
    public class KamikazeOnDeathComponent : MonoBehaviour
    {
        public Player SourcePlayer;
        public float MaxDistance = 15f;
        
        /// <summary>
        /// Start runs on the first frame after AddComponent. By then ProcessKamikaze has already
        /// set SourcePlayer and MaxDistance.
        /// </summary>
        private void Start()
        {
            ExecuteKamikazeEffectOnDeath();
        }
        
        private void ExecuteKamikazeEffectOnDeath()
        {
            if (SourcePlayer == null)
            {
                DalbeVel.LogError("[Kamikaze] SourcePlayer is null!");
                Destroy(gameObject);
                return;
            }

            // Эффект взрыва
            GameObject vfx = global::DalbeVel.MonoBehaviors.KamikazeMono.kamikazeVisual;
            if (vfx != null)
            {
                Instantiate(vfx, transform.position, Quaternion.identity);
            }

            Vector2 explosionPosition = transform.position;
            // Copies the player list to an array before the loop, because TakeDamage inside the
            // loop can kill players.
            var allPlayers = PlayerManager.instance.players.ToArray();
            
            foreach (Player target in allPlayers)
            {
                // Пропускаем ТОЛЬКО игроков в той же команде (включая самого себя)
                if (target.teamID == SourcePlayer.teamID)
                    continue;

                float distance = Vector2.Distance(explosionPosition, target.transform.position);
                bool hasLOS = PlayerManager.instance.CanSeePlayer(transform.position, target).canSee;

                // A target needs both conditions: closer than MaxDistance (15 by default, so 14.9
                // hits and 15 does not), and a line of sight from the explosion point.
                if (distance < MaxDistance && hasLOS)
                {
                    HealthHandler healthHandler = target.GetComponent<HealthHandler>();
                    if (healthHandler != null)
                    {
                        // Sends 200 damage pointing down with lethal set, credited to the source
                        // player and their weapon.
                        healthHandler.TakeDamage(
                            200f * Vector2.down,
                            target.transform.position,
                            SourcePlayer.data.weaponHandler.gameObject,
                            SourcePlayer,
                            lethal: true
                        );
                        
                        // Pushes the target straight away from the blast. The unit direction is
                        // scaled to 12000 and applied as an impulse.
                        healthHandler.TakeForce(
                            (target.transform.position - (Vector3)explosionPosition).normalized * 12000,
                            ForceMode2D.Impulse,
                            true,
                            false,
                            0.8f
                        );
                    }
                }
            }
            
            // The 0.1 s delay keeps the object alive briefly after spawning the visual. Nothing
            // else refers to it afterwards.
            Destroy(gameObject, 0.1f);
        }
    }

    /// <summary>
    /// Kinetic Armor: копим полученный урон, которым потом выстреливаем.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    public class KineticArmorDamagePatch
    {
        /// <summary>
        /// Adds charge only on the client that owns the damaged player, so each hit is counted once
        /// across the network. Example: damage (0, -35) adds 35. Zero damage and self-inflicted
        /// damage add nothing.
        /// </summary>
        public static void Postfix(HealthHandler __instance, Vector2 damage, Player damagingPlayer)
        {
            if (damage.magnitude <= 0f)
                return;

            Player player = __instance.GetComponent<Player>();
            if (player == null) return;
            if (!player.data.view.IsMine) return;
            if (damagingPlayer != null && damagingPlayer == player) return;
            
            KineticArmorMono mono = player.GetComponent<KineticArmorMono>();
            if (mono == null) return;
            mono.AddCharge(damage.magnitude);
        }
    }

    [HarmonyPatch(typeof(Gun), "BulletInit")]
    public class KineticArmorBulletInitPatch
    {
        // Базовый радиус (scale 1). Умножается на размер игрока (не меньше 1).
        private const float BASE_MAX_SPAWN_DISTANCE = 2f;

        /// <summary>
        /// Bullet gets the bonus only on the shooter's own client and only from the player's main
        /// weapon gun.
        /// </summary>
        public static void Postfix(Gun __instance, GameObject bullet)
        {
            if (__instance.player == null) return;
            if (!__instance.player.data.view.IsMine) return;
            if (__instance != __instance.player.data.weaponHandler.gun) return;

            // Если пуля появилась далеко от shootPosition (турели и т.п.) — не применяем.
            if (__instance.shootPosition != null)
            {
                // Example: sizeMultiplier 0.6 with localScale (1.4, 1.4) gives 1.4, so bullets
                // must spawn within 2.8 of shootPosition. With a scale below 1 the radius stays at
                // 2.
                float sizeMult = GetPlayerSizeMultiplier(__instance.player);
                float maxDist = BASE_MAX_SPAWN_DISTANCE * sizeMult;
                if (Vector3.Distance(bullet.transform.position, __instance.shootPosition.position) > maxDist)
                    return;
            }

            KineticArmorMono mono = __instance.player.GetComponent<KineticArmorMono>();
            if (mono == null || mono.GetStoredCharge() <= 0f) return;

            // The bullet's PhotonView ID is how other clients find the same bullet, so bullets
            // without one are skipped before any charge is taken.
            PhotonView pv = bullet.GetComponent<PhotonView>();
            if (pv == null) return;

            // Списываем charge один раз — здесь, на месте стрельбы. Сеть только подтверждает число.
            float bonus = mono.ConsumeCharge();
            int viewID = pv.ViewID;

            // Applied locally first, then broadcast. Applying is idempotent, so doing it again on
            // receipt leaves the same state.
            ApplyKineticEffect(viewID, bonus);
            NetworkingManager.RPC(typeof(KineticArmorBulletInitPatch), nameof(RPC_SetKineticBullet), viewID, bonus);
        }

        /// <summary>
        /// Идемпотентно: повторный вызов лишь перезаписывает бонус урона и визуал.
        /// </summary>
        private static void ApplyKineticEffect(int bulletViewID, float bonusDamage)
        {
            // Returns quietly when the view is not known on this client, for example when the
            // bullet is already gone.
            PhotonView bulletView = PhotonNetwork.GetPhotonView(bulletViewID);
            if (bulletView == null) return;

            GameObject bulletGO = bulletView.gameObject;
            KineticArmorBullet kb = bulletGO.GetComponent<KineticArmorBullet>();
            if (kb == null)
                kb = bulletGO.AddComponent<KineticArmorBullet>();

            kb.bonusDamage = bonusDamage;
            kb.ApplyKineticVisuals();
        }

        /// <summary>
        /// Entry point for other clients. It receives the amount the shooter already consumed and
        /// does not touch any charge itself.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void RPC_SetKineticBullet(int bulletViewID, float bonusDamage)
        {
            ApplyKineticEffect(bulletViewID, bonusDamage);
        }

        /// <summary>
        /// Эффективный множитель размера игрока. sizeMultiplier у карт-уменьшителей часто не меняется,
        /// поэтому берём max с transform.localScale.
        /// </summary>
        private static float GetPlayerSizeMultiplier(Player player)
        {
            // Null player, data or stats falls back to 1, the smallest value this method returns.
            if (player?.data?.stats == null) return 1f;
            float size = player.data.stats.sizeMultiplier;
            float byScale = Mathf.Max(player.transform.localScale.x, player.transform.localScale.y);
            if (byScale > size) size = byScale;
            return Mathf.Max(1f, size);
        }
    }

    /// <summary>
    /// Обработка попадания пули с бонусом: бонус списывается при первом попадании
    /// и наносится владельцем пули как дополнительный урон.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    public class KineticArmorHitPatch
    {
        /// <summary>
        /// Runs on every client before the hit is processed. Blocked hits and hits with viewID -1
        /// do not consume the bonus.
        /// </summary>
        public static void Prefix(
            ProjectileHit __instance,
            Vector2 hitPoint,
            Vector2 hitNormal,
            Vector2 vel,
            int viewID,
            int colliderID,
            ref bool wasBlocked)
        {
            if (wasBlocked || viewID == -1) return;

            KineticArmorBullet kb = __instance.GetComponent<KineticArmorBullet>();
            if (kb == null || kb.bonusDamage <= 0f) return;
            float bonus = kb.bonusDamage;
            // Clears the bonus on every client before the owner checks below. The first unblocked
            // hit uses it up, even one on an object that is not a player, so a later hit cannot
            // deal it again.
            kb.bonusDamage = 0f;

            if (__instance.ownPlayer == null) return;
            // Only the bullet owner's client deals the bonus damage. CallTakeDamage then spreads
            // it over the network.
            if (!__instance.ownPlayer.data.view.IsMine) return;

            PhotonView hitView = PhotonNetwork.GetPhotonView(viewID);
            if (hitView == null) return;

            Player targetPlayer = hitView.GetComponent<Player>();
            if (targetPlayer == null || targetPlayer.data.dead) return;

            HealthHandler targetHealth = targetPlayer.GetComponent<HealthHandler>();
            if (targetHealth == null) return;

            // Deals the stored amount as downward damage, credited to the owner and their current
            // gun.
            targetHealth.CallTakeDamage(
                Vector2.down * bonus,
                new Vector3(hitPoint.x, hitPoint.y, 0f),
                __instance.ownPlayer.data.weaponHandler.gun.gameObject,
                __instance.ownPlayer
            );
        }
    }

    // Помечает пулю карты LifeBet на этапе BulletInit.
    public class LifeBetBullet : MonoBehaviour
    {
        /// <summary>
        /// Set to true during BulletInit for LifeBet shots.
        /// </summary>
        public bool isLifeBetShot;
    }

    [HarmonyPatch(typeof(Gun), "BulletInit")]
    public class LifeBetBulletInitPatch
    {
        private const float BaseMaxSpawnDistance = 2f;

        /// <summary>
        /// Uses the same filters as the Kinetic Armor bullet patch: owner's client, main gun, and
        /// spawn within the size-scaled radius of shootPosition. Passing bullets get a
        /// LifeBetBullet tag.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject bullet)
        {
            if (__instance == null || bullet == null || __instance.player == null)
            {
                return;
            }

            if (__instance.player.data?.view == null || !__instance.player.data.view.IsMine)
            {
                return;
            }

            Gun activeGun = __instance.player.data.weaponHandler?.gun;
            if (__instance != activeGun)
            {
                return;
            }

            // Отсекаем lazer/turret — у них позиция пули далеко от shootPosition. Базовые пули здесь спавнятся у оружия.
            if (__instance.shootPosition != null)
            {
                float maxDistance = BaseMaxSpawnDistance * GetPlayerSizeMultiplier(__instance.player);
                float distance = Vector3.Distance(bullet.transform.position, __instance.shootPosition.position);
                if (distance > maxDistance)
                {
                    return;
                }
            }

            global::DalbeVel.Cards.LifeBetEffect lifeBet = __instance.player.GetComponent<global::DalbeVel.Cards.LifeBetEffect>();
            // Tags only when the player has a LifeBetEffect with a positive cardCount.
            if (lifeBet == null || lifeBet.cardCount <= 0)
            {
                return;
            }

            LifeBetBullet tag = bullet.GetComponent<LifeBetBullet>();
            // Reuses an existing tag, so running twice on the same bullet does not add a second
            // component.
            if (tag == null)
            {
                tag = bullet.AddComponent<LifeBetBullet>();
            }
            tag.isLifeBetShot = true;
        }

        private static float GetPlayerSizeMultiplier(Player player)
        {
            if (player == null || player.data == null)
            {
                return 1f;
            }

            // Starts at 1 when stats are missing, then takes the larger of that and the transform
            // scale. Example: scale (0.8, 1.2) with no stats gives 1.2.
            float size = 1f;
            if (player.data.stats != null)
            {
                size = player.data.stats.sizeMultiplier;
            }
            float byScale = Mathf.Max(player.transform.localScale.x, player.transform.localScale.y);
            if (byScale > size)
            {
                size = byScale;
            }
            return Mathf.Max(1f, size);
        }
    }
}
