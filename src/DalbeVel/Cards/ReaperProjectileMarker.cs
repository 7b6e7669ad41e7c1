/*
 * Tags Reaper bullets and turns their hits into soul steals. A Harmony prefix on
 * ProjectileHit.RPCA_DoHit narrows each hit down to a live enemy player struck by a marked bullet,
 * on the shooter's own client. It then asks the shooter's ReaperSoulTracker whether this target is
 * still unclaimed for the shot and gets the steal amount. Finally it broadcasts the transfer
 * through the shooter's PhotonView, plus a second RPC that draws the drain effect between the two
 * players.
 */
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Метка пули Reaper: владелец и ID выстрела (все пули одного кадра — один выстрел).
    /// </summary>
    public class ReaperProjectileMarker : MonoBehaviour
    {
        public int ownerPlayerID = -1;
        public int shotID = -1;

        public void Initialize(int ownerPlayerID, int shotID)
        {
            this.ownerPlayerID = ownerPlayerID;
            this.shotID = shotID;
        }
    }

    /// <summary>
    /// Попадание пули Reaper: на клиенте владельца крадём душу цели (раз на цель за выстрел)
    /// и рассылаем перенос через PhotonView владельца; эффект кражи рисуется у всех.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    public class ReaperProjectileHitPatch
    {
        public static void Prefix(
            ProjectileHit __instance,
            Vector2 hitPoint,
            Vector2 hitNormal,
            Vector2 vel,
            int viewID,
            int colliderID,
            bool wasBlocked)
        {
            // Blocked hits and hits on objects without a PhotonView steal nothing.
            if (wasBlocked || viewID == -1) return;

            ReaperProjectileMarker marker = __instance.GetComponent<ReaperProjectileMarker>();
            if (marker == null) return;

            Player owner = __instance.ownPlayer;
            if (owner == null || owner.data == null || owner.data.view == null) return;
            // Only the client that owns the shooter goes on, so each hit is judged once and not on
            // every client that handles it.
            if (!owner.data.view.IsMine) return;
            if (owner.playerID != marker.ownerPlayerID) return;

            PhotonView hitView = PhotonNetwork.GetPhotonView(viewID);
            if (hitView == null) return;

            Player target = hitView.GetComponent<Player>();
            if (target == null || target.data == null || target.data.dead) return;
            if (target == owner || target.teamID == owner.teamID) return;

            ReaperSoulTracker tracker = owner.GetComponent<ReaperSoulTracker>();
            if (tracker == null) return;

            // Several bullets of one shot can hit the same target. The tracker accepts only the
            // first hit for each shot and target pair.
            if (!tracker.TryConsumeTargetForShot(marker.shotID, target.playerID)) return;

            float rawSteal = tracker.CalculateRawSteal(target.data);
            if (rawSteal <= 0f) return;

            // RpcTarget.All includes the sender, so the shooter applies the transfer through the
            // same RPC as everyone else.
            owner.data.view.RPC("RPCA_GARRALOR_ReaperTransfer", RpcTarget.All, target.playerID, rawSteal);
            NetworkingManager.RPC(typeof(ReaperProjectileHitPatch), nameof(RPC_ReaperSoulDrain), target.playerID, owner.playerID);
        }

        [UnboundRPC]
        public static void RPC_ReaperSoulDrain(int targetPlayerID, int ownerPlayerID)
        {
            Player target = FindPlayer(targetPlayerID);
            Player owner = FindPlayer(ownerPlayerID);
            if (target == null || owner == null) return;

            ReaperSoulEffect.SpawnEffect(target.transform.position, owner.transform.position);
        }

        /// <summary>
        /// Scans the players by playerID. Returns null when the manager, its list or a matching
        /// player is absent.
        /// </summary>
        private static Player FindPlayer(int playerID)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return null;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != null && player.playerID == playerID) return player;
            }

            return null;
        }
    }
}
