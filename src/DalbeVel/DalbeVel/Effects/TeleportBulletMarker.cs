/*
 * Turns a bullet into a teleport shot that moves its owner to the first point it hits. Awake puts
 * this effect at the front of the bullet's ProjectileHit effect list, and Start recolors the
 * projectile, its sprites and its trails light blue. Initialize must set the owner's player ID
 * before a hit, because the owner is looked up by that ID. On a hit, only the client whose view
 * owns that player works out a point half a unit out along the surface normal and sends it by RPC.
 * Each client that runs the RPC finds the player and passes the point to its BulletTeleporterMono.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Attached to each bullet clone that will trigger a teleport on its next hit.
    /// Handles visuals (blue trail/color) and triggers the teleport logic via RayHitEffect.
    /// </summary>
    public class TeleportBulletMarker : RayHitEffect
    {
        /// <summary>
        /// Stays -1 until Initialize runs; DoHitEffect does nothing when no player has this ID.
        /// </summary>
        private int ownerPlayerID = -1;
        /// <summary>
        /// Set on the first teleporting hit so later hits by the same bullet do nothing; Initialize
        /// clears it.
        /// </summary>
        private bool hasTeleported = false;

        private ProjectileHit projectileHit;

        private void Awake()
        {
            // Cached in Awake so it is ready for the insert below and for ApplyVisuals in Start.
            projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit != null && projectileHit.effects != null)
            {
                // Add ourselves to run before other hit effects
                projectileHit.effects.Insert(0, this);
            }
        }

        public void Initialize(int playerID)
        {
            ownerPlayerID = playerID;
            hasTeleported = false;
            // Visuals applied in Start()
        }

        private void Start()
        {
            ApplyVisuals();
        }

        private void ApplyVisuals()
        {
            // Same light blue as the default color of TeleportWaveEffect.
            Color teleportColor = new Color(0.4f, 0.85f, 1f, 1f);

            if (projectileHit != null)
                projectileHit.projectileColor = teleportColor;

            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (var sr in renderers)
                if (sr != null) sr.color = teleportColor;

            TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
            foreach (var trail in trails)
            {
                if (trail != null)
                {
                    trail.startColor = teleportColor;
                    // End alpha 0 fades the trail out toward its tail.
                    trail.endColor = new Color(teleportColor.r, teleportColor.g, teleportColor.b, 0f);
                }
            }

            // Disable team coloring so our blue visuals are not overwritten by team color.
            SetTeamColor[] teamColors = GetComponentsInChildren<SetTeamColor>();
            foreach (var tc in teamColors)
                tc.enabled = false;
        }

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (hasTeleported)
                return HasToReturn.canContinue;

            if (hit == null)
                return HasToReturn.canContinue;

            Player ownerPlayer = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == ownerPlayerID);
            if (ownerPlayer == null || ownerPlayer.data == null || ownerPlayer.data.dead)
                return HasToReturn.canContinue;

            // Only the owner's client sends the RPC, so a hit that several clients see leads to
            // one teleport broadcast.
            if (!ownerPlayer.data.view.IsMine)
                return HasToReturn.canContinue;

            // Set before the RPC so that a later hit by this bullet cannot queue a second
            // teleport.
            hasTeleported = true;
            
            Vector3 hitPoint = (Vector3)hit.point;
            Vector3 hitNormal = (Vector3)hit.normal;
            // Example: a hit at (3, 0, 0) on a surface with normal (-1, 0, 0) gives (2.5, 0, 0),
            // half a unit clear of the surface.
            Vector3 teleportPos = hitPoint + (hitNormal * 0.5f);
            
            // The position goes as three floats, and RPC_DoTeleport builds the vector again from
            // them.
            NetworkingManager.RPC(typeof(TeleportBulletMarker), nameof(RPC_DoTeleport), ownerPlayerID, teleportPos.x, teleportPos.y, teleportPos.z);
            
            // canContinue lets the other hit effects and normal damage still run after the
            // teleport is queued.
            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        public static void RPC_DoTeleport(int playerID, float x, float y, float z)
        {
            // Find the player
            Player player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null) return;

            // Find the behavior on the player
            var behavior = player.GetComponent<BulletTeleporterMono>();
            // A player without BulletTeleporterMono ignores the teleport.
            if (behavior != null)
            {
                behavior.PerformTeleport(new Vector3(x, y, z));
            }
        }
    }
}
