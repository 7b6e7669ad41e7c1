/*
 * Turns some of a player's main-gun shots into executioner bullets that kill on hit, and syncs a
 * critical-block roll. On the shooter's client, BulletInitPatch keeps only main-gun bullets
 * spawned near the muzzle and asks ExecutionerMono whether the shot executes. It then marks the
 * bullet locally and broadcasts the bullet's PhotonView ID so other clients mark it too. When a
 * marked bullet hits a living, non-respawning player without being blocked, ExecutionerPatch skips
 * the normal hit on every client, and only the shooter's client sends the death RPC and an effect
 * RPC. Both death postfixes report deaths to ExecutionerMono. ExtendedGuardSyncPatch rolls crit
 * blocks on the blocker's client and broadcasts a success.
 */
using HarmonyLib;
using UnityEngine;
using UnboundLib.Networking;
using UnboundLib;
using System.Linq;
using Photon.Pun;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using DalbeVel.Effects;

namespace DalbeVel.Patches
{
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    public class BulletInitPatch
    {
        /// <summary>
        /// Allowed distance in world units between a new bullet and the shoot position, before
        /// scaling by player size.
        /// </summary>
        private const float BASE_MAX_SPAWN_DISTANCE = 2f;

        static void Postfix(Gun __instance, GameObject bullet)
        {
            if (__instance.player == null) return;
            // Only the shooter's client decides whether a shot executes; other clients learn the
            // result through RPC_SetExecutionerBullet.
            if (!__instance.player.data.view.IsMine) return;
            
            var weaponGun = __instance.player.data.weaponHandler.gun;
            // Bullets from any Gun other than the weapon handler's gun are ignored.
            if (__instance != weaponGun) return;

            if (__instance.shootPosition != null)
            {
                // Пропускаем пули, появившиеся далеко от точки выстрела.
                // Допустимая дистанция масштабируется размером игрока.
                float playerSizeMult = GetPlayerSizeMultiplier(__instance.player);
                // Example: a size multiplier of 1.5 gives a limit of 3, so a bullet spawned 3.2
                // units from the muzzle is skipped. Because the multiplier is never below 1, the
                // limit is never below 2.
                float maxAllowedDistance = BASE_MAX_SPAWN_DISTANCE * playerSizeMult;

                float distance = Vector3.Distance(bullet.transform.position, __instance.shootPosition.position);
                if (distance > maxAllowedDistance)
                {
                    return;
                }
            }

            var mono = __instance.player.GetComponent<ExecutionerMono>();
            if (mono == null) return;

            // TryExecute is reached only for bullets that passed the filters above, so only
            // main-gun muzzle shots count toward it.
            if (mono.TryExecute())
            {
                var pv = bullet.GetComponent<PhotonView>();
                if (pv == null) return;

                int viewID = pv.ViewID;
                // The shooter marks the bullet directly. ApplyExecutionerEffect reuses an existing
                // ExecutionerBullet, so applying it twice to one ID adds no second component.
                ApplyExecutionerEffect(viewID);

                NetworkingManager.RPC(typeof(BulletInitPatch), nameof(RPC_SetExecutionerBullet), viewID);
            }
        }

        /// <summary>
        /// Looks the bullet up by view ID, so the same code works on any client; it returns quietly
        /// if this client has no view with that ID.
        /// </summary>
        private static void ApplyExecutionerEffect(int bulletViewID)
        {
            PhotonView pv = PhotonNetwork.GetPhotonView(bulletViewID);
            if (pv == null) return;

            GameObject bulletGO = pv.gameObject;
            var exe = bulletGO.GetComponent<ExecutionerBullet>();
            if (exe == null)
            {
                exe = bulletGO.AddComponent<ExecutionerBullet>();
            }

            exe.isExecutionerShot = true;
            exe.ApplyBloodyVisuals();
        }

        [UnboundRPC]
        public static void RPC_SetExecutionerBullet(int bulletViewID)
        {
            ApplyExecutionerEffect(bulletViewID);
        }

        /// <summary>
        /// Uses the larger of the stat size multiplier and the larger of the transform's x and y
        /// scale, floored at 1. Example: stat 0.8 and scale (1.3, 1.1) give 1.3; stat 0.5 and scale
        /// 0.7 give 1.
        /// </summary>
        private static float GetPlayerSizeMultiplier(Player player)
        {
            if (player == null || player.data == null) return 1f;

            float sizeMultiplier = 1f;

            if (player.data.stats != null)
            {
                sizeMultiplier = player.data.stats.sizeMultiplier;
            }

            float transformScale = Mathf.Max(player.transform.localScale.x, player.transform.localScale.y);
            if (transformScale > sizeMultiplier)
            {
                sizeMultiplier = transformScale;
            }

            return Mathf.Max(1f, sizeMultiplier);
        }
    }

    // ExecutionerPatch - патч ПОПАДАНИЯ
    // Срабатывает для КАЖДОГО попадания в DoHit
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    [HarmonyPriority(Priority.Last)]
    public class ExecutionerPatch
    {
        /// <summary>
        /// Runs on every client. Returning true lets RPCA_DoHit proceed normally; returning false
        /// skips the original hit, so the hit applies no damage of its own. A viewID of -1 means
        /// the hit has no target view.
        /// </summary>
        public static bool Prefix(ProjectileHit __instance, Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID, int colliderID, ref bool wasBlocked)
        {
            if (wasBlocked || viewID == -1)
                return true;

            var exeBullet = __instance.GetComponent<ExecutionerBullet>();
            if (exeBullet == null || !exeBullet.isExecutionerShot)
                return true;

            PhotonView targetPV = PhotonNetwork.GetPhotonView(viewID);
            if (targetPV == null)
                return true;

            Player target = targetPV.GetComponent<Player>();
            if (target == null || target.data.dead)
                return true;

            HealthHandler health = target.GetComponent<HealthHandler>();
            // A target that is already respawning gets the normal hit, so a second death is not
            // forced during the revive.
            if (health == null || health.isRespawning)
                return true;

            // Only the shooter's client sends the death; the other clients still return false
            // below, so the kill reaches them only through the RPC.
            if (__instance.ownPlayer != null && __instance.ownPlayer.data.view.IsMine)
            {
                var direction = ((Vector2)(target.transform.position - __instance.ownPlayer.transform.position)).normalized;

                // With respawns left, the Phoenix death is used, so the respawn is spent rather
                // than bypassed. This also triggers DeathDefyPhoenixPatch and
                // ExecutionerDeathPhoenixPatch.
                if (target.data.stats.remainingRespawns > 0)
                {
                    target.data.view.RPC("RPCA_Die_Phoenix", RpcTarget.All, direction);
                }
                else
                {
                    target.data.view.RPC("RPCA_Die", RpcTarget.All, direction);
                }

                NetworkingManager.RPC(typeof(ExecutionerPatch), nameof(RPC_ShowExecuteEffect),
                    __instance.ownPlayer.playerID, target.transform.position.x, target.transform.position.y, target.transform.position.z);
            }
            return false;
        }

        [UnboundRPC]
        public static void RPC_ShowExecuteEffect(int attackerPlayerID, float posX, float posY, float posZ)
        {
            ExecutionerMono.ShowExecuteTextStatic(attackerPlayerID, new Vector3(posX, posY, posZ));
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die")]
    public class ExecutionerDeathPatch
    {
        /// <summary>
        /// RPCA_Die and RPCA_Die_Phoenix are patched separately so that ExecutionerMono hears about
        /// deaths through either path.
        /// </summary>
        public static void Postfix(HealthHandler __instance, Vector2 deathDirection)
        {
            var player = __instance.GetComponent<Player>();
            if (player == null) return;
            ExecutionerMono.OnPlayerDied(player.playerID);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    public class ExecutionerDeathPhoenixPatch
    {
        public static void Postfix(HealthHandler __instance, Vector2 deathDirection)
        {
            var player = __instance.GetComponent<Player>();
            if (player == null) return;
            ExecutionerMono.OnPlayerDied(player.playerID);
        }
    }

    // ExtendedGuardSyncPatch - синхронизация критического блока между всеми
    [HarmonyPatch(typeof(Block), "RPCA_DoBlock")]
    public class ExtendedGuardSyncPatch
    {
        private static int patchCallCount = 0;

        /// <summary>
        /// Rolls only for a default-trigger first block on the blocker's own client, so one roll
        /// happens per block press and its result is shared by RPC.
        /// </summary>
        public static void Prefix(Block __instance, bool firstBlock, bool dontSetCD, BlockTrigger.BlockTriggerType triggerType, Vector3 useBlockPos, bool onlyBlockEffects)
        {
            patchCallCount++;

            if (triggerType != BlockTrigger.BlockTriggerType.Default)
            {
                return;
            }

            if (!firstBlock)
            {
                return;
            }

            Player player = __instance.GetComponent<Player>();
            if (player == null)
            {
                return;
            }

            var extendedGuard = player.GetComponent<ExtendedGuardMono>();
            if (extendedGuard == null)
            {
                return;
            }

            var characterData = player.GetComponent<CharacterData>();
            if (characterData == null)
            {
                return;
            }

            if (!characterData.view.IsMine)
            {
                return;
            }

            // Example: with a crit chance of 0.25, a roll of 0.1 triggers the RPC and 0.3 does
            // not; a chance of 0 never triggers.
            float randomValue = UnityEngine.Random.value;
            float critChance = extendedGuard.GetCritChance();

            if (randomValue < critChance)
            {
                NetworkingManager.RPC(typeof(ExtendedGuardSyncPatch),
                    nameof(RPC_ActivateCritBlock), player.playerID);
            }
        }

        [UnboundRPC]
        public static void RPC_ActivateCritBlock(int playerID)
        {
            Player player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null)
            {
                return;
            }

            var mono = player.GetComponent<ExtendedGuardMono>();
            if (mono != null)
            {
                mono.ActivateCritBlockFromRPC();
            }
        }
    }
}
