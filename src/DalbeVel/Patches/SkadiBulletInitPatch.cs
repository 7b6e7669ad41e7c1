/*
 * Marks about half of the shots fired by a player who carries SkadiOwnerEffect as Skadi bullets,
 * and makes those bullets slow the players they hit and block their regeneration.
 * SkadiBulletInitPatch runs after Gun.BulletInit on the owning client only. It rolls the chance,
 * tags the bullet with a SkadiBullet component and sends the bullet's PhotonView id so receiving
 * clients tag the same bullet. SkadiHitPatch runs after ProjectileHit.RPCA_DoHit, where the
 * owner's client turns a hit by a tagged bullet into a synced call that applies the debuff by
 * player id.
 */
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace DalbeVel.Patches
{
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    internal class SkadiBulletInitPatch
    {
        /// <summary>
        /// Base allowed gap between a new bullet and the gun's shootPosition, scaled by
        /// GetPlayerSizeMultiplier; bullets spawned farther away are never rolled.
        /// </summary>
        private const float BaseMaxSpawnDistance = 2f;

        /// <summary>
        /// Checks run before the random roll, and only the client that owns the player gets past
        /// HasAuthority, so each bullet is rolled once and the outcome is shared by view id.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject bullet)
        {
            if (__instance == null || bullet == null || __instance.player == null)
            {
                return;
            }

            Player player = __instance.player;
            if (!HasAuthority(player))
            {
                return;
            }

            Gun activeGun = player.data?.weaponHandler?.gun;
            // Only bullets from the gun held in the player's weapon handler qualify; a missing
            // data or handler makes activeGun null, so the bullet is skipped.
            if (__instance != activeGun)
            {
                return;
            }

            if (__instance.shootPosition != null)
            {
                // Example: stats sizeMultiplier 1.5 and localScale 1.2 give a multiplier of 1.5,
                // so maxDistance is 3 and a bullet 3.5 units from shootPosition is skipped; with
                // no shootPosition the distance check is not made.
                float maxDistance = BaseMaxSpawnDistance * GetPlayerSizeMultiplier(player);
                float distance = Vector3.Distance(bullet.transform.position, __instance.shootPosition.position);
                if (distance > maxDistance)
                {
                    return;
                }
            }

            if (player.GetComponent<global::DalbeVel.Cards.SkadiOwnerEffect>() == null)
            {
                return;
            }

            // Random.value lies in [0, 1], so only values below 0.5 pass and roughly half of the
            // eligible bullets become Skadi bullets.
            if (Random.value >= 0.5f)
            {
                return;
            }

            // A bullet without a PhotonView has no id to send, so it is tagged on this client
            // only.
            PhotonView photonView = bullet.GetComponent<PhotonView>();
            if (photonView == null)
            {
                ApplySkadiBullet(bullet);
                return;
            }

            // Tags locally first, then sends the same id; offline no RPC is sent, because the
            // local call is the only one needed.
            ApplySkadiBullet(photonView.ViewID);

            if (!PhotonNetwork.OfflineMode)
            {
                NetworkingManager.RPC(typeof(SkadiBulletInitPatch), nameof(RPC_SetSkadiBullet), photonView.ViewID);
            }
        }

        [UnboundRPC]
        public static void RPC_SetSkadiBullet(int bulletViewID)
        {
            ApplySkadiBullet(bulletViewID);
        }

        private static void ApplySkadiBullet(int bulletViewID)
        {
            PhotonView photonView = PhotonNetwork.GetPhotonView(bulletViewID);
            // An id with no matching view on this client is ignored.
            if (photonView == null)
            {
                return;
            }

            ApplySkadiBullet(photonView.gameObject);
        }

        private static void ApplySkadiBullet(GameObject bullet)
        {
            if (bullet == null)
            {
                return;
            }

            // Reuses an existing SkadiBullet so a repeated tag for the same bullet adds no second
            // component, then refreshes its visuals.
            SkadiBullet skadiBullet = bullet.GetComponent<SkadiBullet>();
            if (skadiBullet == null)
            {
                skadiBullet = bullet.AddComponent<SkadiBullet>();
            }

            skadiBullet.ApplyVisuals();
        }

        private static bool HasAuthority(Player player)
        {
            // Offline every player counts as local; online only the client whose view IsMine acts,
            // so an effect is started once rather than by every client.
            if (PhotonNetwork.OfflineMode)
            {
                return true;
            }

            return player?.data?.view != null && player.data.view.IsMine;
        }

        private static float GetPlayerSizeMultiplier(Player player)
        {
            if (player == null || player.data == null)
            {
                return 1f;
            }

            float statsSizeMultiplier = player.data.stats != null
                ? player.data.stats.sizeMultiplier
                : 1f;
            // Takes the larger scale axis and floors the result at 1, so a small player never gets
            // a limit below BaseMaxSpawnDistance.
            float transformScale = Mathf.Max(player.transform.localScale.x, player.transform.localScale.y);
            return Mathf.Max(1f, statsSizeMultiplier, transformScale);
        }
    }

    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    [HarmonyPriority(Priority.Last)]
    internal class SkadiHitPatch
    {
        /// <summary>
        /// Blocked hits and hits with viewID -1 never apply the debuff.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, int viewID, bool wasBlocked)
        {
            if (wasBlocked || viewID == -1 || __instance == null)
            {
                return;
            }

            SkadiBullet skadiBullet = __instance.GetComponent<SkadiBullet>();
            if (skadiBullet == null || !skadiBullet.IsSkadiShot)
            {
                return;
            }

            Player owner = __instance.ownPlayer;
            // Only the bullet owner's client goes on, so one hit sends one debuff call instead of
            // one from each client.
            if (!HasAuthority(owner))
            {
                return;
            }

            if (!__instance.bulletCanDealDeamage)
            {
                return;
            }

            PhotonView photonView = PhotonNetwork.GetPhotonView(viewID);
            if (photonView == null)
            {
                return;
            }

            Player target = photonView.GetComponent<Player>();
            if (!IsValidTarget(owner, target))
            {
                return;
            }

            ApplySkadiDebuffSynced(target.playerID);
        }

        private static void ApplySkadiDebuffSynced(int targetPlayerID)
        {
            // Offline the RPC is replaced by a direct call with the same player id.
            if (PhotonNetwork.OfflineMode)
            {
                RPCA_ApplySkadiDebuff(targetPlayerID);
                return;
            }

            NetworkingManager.RPC(typeof(SkadiHitPatch), nameof(RPCA_ApplySkadiDebuff), targetPlayerID);
        }

        [UnboundRPC]
        public static void RPCA_ApplySkadiDebuff(int targetPlayerID)
        {
            // The player is found again by id on each client; a missing or dead target is ignored.
            Player target = FindPlayer(targetPlayerID);
            if (target == null || target.data == null || target.data.dead)
            {
                return;
            }

            if (target.data.stats != null)
            {
                target.data.stats.RPCA_AddSlow(0.5f);
            }

            // One SkadiRegenBlockEffect per player is reused, and each hit calls Apply(2f) on it
            // again.
            global::DalbeVel.Cards.SkadiRegenBlockEffect regenBlock = target.GetComponent<global::DalbeVel.Cards.SkadiRegenBlockEffect>();
            if (regenBlock == null)
            {
                regenBlock = target.gameObject.AddComponent<global::DalbeVel.Cards.SkadiRegenBlockEffect>();
            }

            regenBlock.Apply(2f);
        }

        /// <summary>
        /// Both players must exist, have data and be alive; teams are not compared.
        /// </summary>
        private static bool IsValidTarget(Player owner, Player target)
        {
            if (owner == null || target == null)
            {
                return false;
            }

            if (owner.data == null || target.data == null)
            {
                return false;
            }

            if (owner.data.dead || target.data.dead)
            {
                return false;
            }

            return true;
        }

        private static bool HasAuthority(Player player)
        {
            if (PhotonNetwork.OfflineMode)
            {
                return true;
            }

            return player?.data?.view != null && player.data.view.IsMine;
        }

        private static Player FindPlayer(int playerID)
        {
            // Returns null when PlayerManager or its list is missing or no player has the id.
            return PlayerManager.instance?.players?.FirstOrDefault(player => player != null && player.playerID == playerID);
        }
    }
}
