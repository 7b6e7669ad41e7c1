/*
 * Harmony prefixes hook the game's projectile-hit, damage, force and heal paths, plus block and
 * dodge handling. While AegisShieldMono.IsShieldActiveForPlayer holds for a living, non-respawning
 * player, the damage and force prefixes return false to skip the original. The hit prefix marks
 * the hit as blocked. Zero damage or force and any missing object fall through unchanged. The heal
 * prefix scales healing by WeakenedHealMono's multiplier, and the block prefix lets BombermanMono
 * place a mine. The dodge prefix lets the projectile owner roll DancerMono.TryDodge, cancelling
 * the hit and broadcasting a MISS display by RPC on success.
 */
using System.Linq;
using Photon.Pun;
using UnboundLib;

namespace DalbeVel.Patches
{
    /// <summary>
    /// RPCA_DoHit carries two prefixes in this file: this one and DancerDodgePatch.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    public class AegisShieldPatch_RPCA_DoHit
    {
        public static bool Prefix(
            ProjectileHit __instance,
            UnityEngine.Vector2 hitPoint,
            UnityEngine.Vector2 hitNormal,
            UnityEngine.Vector2 vel,
            int viewID,
            int colliderID,
            ref bool wasBlocked)
        {
            // A viewID of -1 passes straight to the original without any lookup.
            if (viewID == -1)
                return true;

            Photon.Pun.PhotonView photonView = Photon.Pun.PhotonNetwork.GetPhotonView(viewID);
            if (photonView == null)
                return true;

            // The target is resolved through the PhotonView's Player component. Non-player targets
            // are not affected.
            Player hitPlayer = photonView.GetComponent<Player>();
            if (hitPlayer == null)
                return true;
            if (hitPlayer.data == null || hitPlayer.data.dead)
                return true;
            if (hitPlayer.data.healthHandler == null || hitPlayer.data.healthHandler.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(hitPlayer))
                return true;

            // Writing the ref changes the argument the original receives. The original still runs,
            // because the prefix returns true.
            wasBlocked = true;
            return true;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    public class AegisShieldPatch_DoDamage
    {
        /// <summary>
        /// Returning false skips DoDamage entirely, so a shielded player takes none of this damage.
        /// </summary>
        public static bool Prefix(
            HealthHandler __instance,
            ref UnityEngine.Vector2 damage,
            UnityEngine.Vector2 position,
            UnityEngine.Color blinkColor,
            UnityEngine.GameObject damagingWeapon,
            Player damagingPlayer,
            bool healthRemoval,
            bool lethal,
            bool ignoreBlock)
        {
            if (__instance == null)
                return true;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return true;
            if (player.data == null || player.data.dead)
                return true;
            if (__instance.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(player))
                return true;

            return false;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "CallTakeDamage")]
    public class AegisShieldPatch_CallTakeDamage
    {
        public static bool Prefix(
            HealthHandler __instance,
            UnityEngine.Vector2 damage,
            UnityEngine.Vector2 position,
            UnityEngine.GameObject damagingWeapon,
            Player damagingPlayer,
            bool lethal)
        {
            // Zero-damage calls pass through before any component lookup.
            if (__instance == null || damage == UnityEngine.Vector2.zero)
                return true;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return true;
            if (player.data == null || player.data.dead)
                return true;
            if (__instance.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(player))
                return true;

            return false;
        }
    }

    /// <summary>
    /// The argument-type list selects one TakeDamage overload. Overloads with other signatures are
    /// not patched by this attribute.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "TakeDamage", new System.Type[]
    {
        typeof(UnityEngine.Vector2),
        typeof(UnityEngine.Vector2),
        typeof(UnityEngine.Color),
        typeof(UnityEngine.GameObject),
        typeof(Player),
        typeof(bool),
        typeof(bool)
    })]
    public class AegisShieldPatch_TakeDamage
    {
        public static bool Prefix(
            HealthHandler __instance,
            UnityEngine.Vector2 damage,
            UnityEngine.Vector2 position,
            UnityEngine.Color dmgColor,
            UnityEngine.GameObject damagingWeapon,
            Player damagingPlayer,
            bool lethal,
            bool ignoreBlock)
        {
            if (__instance == null || damage == UnityEngine.Vector2.zero)
                return true;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return true;
            if (player.data == null || player.data.dead)
                return true;
            if (__instance.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(player))
                return true;

            return false;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "RPCA_SendTakeDamage")]
    public class AegisShieldPatch_RPCA_SendTakeDamage
    {
        /// <summary>
        /// This is the same shield gate on the RPC path. It has no zero-damage shortcut, unlike
        /// CallTakeDamage and TakeDamage.
        /// </summary>
        public static bool Prefix(
            HealthHandler __instance,
            ref UnityEngine.Vector2 damage,
            UnityEngine.Vector2 position,
            bool lethal,
            int playerID)
        {
            if (__instance == null)
                return true;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return true;
            if (player.data == null || player.data.dead)
                return true;
            if (__instance.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(player))
                return true;

            return false;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "TakeForce")]
    public class AegisShieldPatch_TakeForce
    {
        /// <summary>
        /// Shielded players ignore incoming force, so knockback is cancelled along with damage.
        /// </summary>
        public static bool Prefix(
            HealthHandler __instance,
            ref UnityEngine.Vector2 force,
            UnityEngine.ForceMode2D forceMode,
            bool forceIgnoreMass,
            bool ignoreBlock,
            float setFlying)
        {
            if (__instance == null || force == UnityEngine.Vector2.zero)
                return true;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return true;
            if (player.data == null || player.data.dead)
                return true;
            if (__instance.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(player))
                return true;

            // This is checked last, so it only matters for shielded players. When it reports true,
            // the force is applied despite the shield.
            if (AntiKnockbackHelper.IsCalledFromOutOfBounds())
                return true;

            return false;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "RPCA_SendTakeForce")]
    public class AegisShieldPatch_RPCA_SendTakeForce
    {
        /// <summary>
        /// Here forceMode arrives as an int, not as ForceMode2D. The gate is otherwise the same as
        /// TakeForce.
        /// </summary>
        public static bool Prefix(
            HealthHandler __instance,
            UnityEngine.Vector2 force,
            int forceMode,
            bool forceIgnoreMass,
            bool ignoreBlock,
            float setFlying)
        {
            if (__instance == null || force == UnityEngine.Vector2.zero)
                return true;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return true;
            if (player.data == null || player.data.dead)
                return true;
            if (__instance.isRespawning)
                return true;

            if (!Effects.AegisShieldMono.IsShieldActiveForPlayer(player))
                return true;

            if (AntiKnockbackHelper.IsCalledFromOutOfBounds())
                return true;

            return false;
        }
    }

    /// <summary>
    /// Patch для эффекта WeakenedHeal - уменьшает получаемое лечение
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "Heal")]
    public class HealEffectPatch
    {
        /// <summary>
        /// A void prefix never skips Heal; it only rescales the amount. For example, a multiplier
        /// of 0.5 turns a heal of 40 into 20.
        /// </summary>
        [HarmonyLib.HarmonyPrefix]
        private static void Prefix(HealthHandler __instance, ref float healAmount)
        {
            Cards.WeakenedHealMono weakenedHeal = __instance.GetComponent<Cards.WeakenedHealMono>();
            // Without the component, or with weight 0 or less, the heal amount is left unchanged.
            if (weakenedHeal != null && weakenedHeal.GetWeight() > 0)
            {
                float healMultiplier = weakenedHeal.GetHealMultiplier();
                healAmount *= healMultiplier;
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Block), "RPCA_DoBlock")]
    internal static class BombermanBlockPatch
    {
        public static void Prefix(
            Block __instance,
            bool firstBlock,
            bool dontSetCD,
            BlockTrigger.BlockTriggerType triggerType,
            UnityEngine.Vector3 useBlockPos,
            bool onlyBlockEffects)
        {
            // Only the first block of a press with the default trigger places a mine. Other block
            // types return early.
            if (!firstBlock || triggerType != BlockTrigger.BlockTriggerType.Default || __instance == null)
                return;

            Player player = __instance.GetComponent<Player>();
            if (player == null)
                return;

            Cards.BombermanMono bomberman = player.GetComponent<Cards.BombermanMono>();
            if (bomberman == null)
                return;

            // The current Player and Block are handed over before each placement attempt.
            bomberman.Initialize(player, __instance);
            bomberman.TryPlaceMineFromBlock();
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    [HarmonyLib.HarmonyPriority(800)]
    public class DancerDodgePatch
    {
        public static bool Prefix(
            ProjectileHit __instance,
            UnityEngine.Vector2 hitPoint,
            UnityEngine.Vector2 hitNormal,
            UnityEngine.Vector2 vel,
            int viewID,
            int colliderID,
            bool wasBlocked)
        {
            // wasBlocked is taken by value here, so this reads the argument as it was passed in.
            if (wasBlocked) return true; // пропускаем уже заблокированные
            if (viewID == -1) return true;

            PhotonView targetView = PhotonNetwork.GetPhotonView(viewID);
            if (targetView == null) return true;

            HealthHandler healthHandler = targetView.GetComponent<HealthHandler>();
            if (healthHandler == null || healthHandler.isRespawning) return true;

            Player player = healthHandler.GetComponent<Player>();
            if (player == null || player.data == null || player.data.dead) return true;

            Block block = healthHandler.GetComponent<Block>();
            // A player who is actively blocking gets no dodge roll.
            if (block != null && block.IsBlocking()) return true;

            // Ищем карточку
            Effects.DancerMono dancer = player.GetComponent<Effects.DancerMono>();
            if (dancer == null) return true;

            // Только владелец снаряда может инициировать проверку
            if (!__instance.view.IsMine) return true;
            
            UnityEngine.Debug.Log($"[GARRALOR] TryDodge.");
            if (dancer.TryDodge())
            {
                // Синхронизируем отображение MISS у всех клиентов
                NetworkingManager.RPC(typeof(DancerDodgePatch), nameof(RPC_ShowDodgeEffect), player.playerID);
                return false; // отменяем урон
            }

            return true;
        }

        /// <summary>
        /// Runs on the clients reached by NetworkingManager.RPC. An unknown playerID, or a player
        /// without DancerMono, does nothing.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void RPC_ShowDodgeEffect(int playerID)
        {
            Player player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null) return;

            Effects.DancerMono dancer = player.GetComponent<Effects.DancerMono>();
            if (dancer != null)
            {
                dancer.ShowMissText();
            }
        }
    }

}
