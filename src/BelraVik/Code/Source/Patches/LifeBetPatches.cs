/*
 * A Harmony prefix on the projectile-hit RPC, run on the shooter's own client, reports a hit by a
 * marked LifeBet bullet on a living enemy player. It passes the target and the bullet's damage to
 * the shooter's LifeBetEffect. Blocked hits, hits with no PhotonView and bullets that cannot deal
 * damage are ignored.
 */
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Patches
{
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    [HarmonyPriority(Priority.Last)]
    public class LifeBetHitPatch
    {
        public static void Prefix(ProjectileHit __instance, Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID, int colliderID, ref bool wasBlocked)
        {
            if (wasBlocked || viewID == -1 || __instance == null)
                return;

            var lifeBetBullet = __instance.GetComponent<LifeBetBullet>();
            if (lifeBetBullet == null || !lifeBetBullet.isLifeBetShot)
                return;

            Player owner = __instance.ownPlayer;
            // Only the shooter's owning client triggers the effect, so it fires once per hit.
            if (owner == null || owner.data?.view == null || !owner.data.view.IsMine)
                return;

            var targetView = PhotonNetwork.GetPhotonView(viewID);
            if (targetView == null)
                return;

            var target = targetView.GetComponent<Player>();
            if (!IsValidTarget(owner, target))
                return;

            if (!__instance.bulletCanDealDeamage)
                return;

            var effect = owner.GetComponent<global::DalbeVel.Cards.LifeBetEffect>();
            // Base damage times the multiplier, clamped at zero. For example, 50 × 1.2 gives 60,
            // and a negative product becomes 0.
            float dmg = Mathf.Max(0f, __instance.damage * __instance.dealDamageMultiplierr);
            effect?.TryTriggerFromBullet(target, dmg);
        }

        /// <summary>
        /// Rejects self-hits, teammates, players without data, and cases where either side is
        /// already dead.
        /// </summary>
        private static bool IsValidTarget(Player owner, Player target)
        {
            if (owner == null || target == null || owner == target)
                return false;
            if (owner.teamID == target.teamID)
                return false;
            if (owner.data == null || target.data == null)
                return false;
            if (owner.data.dead || target.data.dead)
                return false;
            return true;
        }
    }
}
