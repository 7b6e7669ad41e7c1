/*
 * Turns a projectile into a swap shot: its first hit on another living player swaps the shooter
 * and that player. Start puts the marker at the front of the projectile's hit effect list and
 * recolors the bullet. DoHitEffect runs its checks only on the client that owns the shooter and
 * sends the hit-time positions to RPC_DoSwap. Every client runs RPC_DoSwap to move both players,
 * clear their velocities and spawn ghost, path and diamond wave effects at their old spots.
 * Initialize supplies the shooter's player ID, which the hit checks compare against.
 */
using System.Linq;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;

namespace DalbeVel.Effects
{
    public class SwapBulletMarker : RayHitEffect
    {
        private int ownerPlayerID = -1;
        /// <summary>
        /// Set once a swap has been sent, so later hits from the same bullet do nothing more.
        /// </summary>
        private bool hasSwapped = false;
        private ProjectileHit projectileHit;

        public void Initialize(int playerID)
        {
            ownerPlayerID = playerID;
            hasSwapped = false;
        }

        private void Start()
        {
            projectileHit = GetComponent<ProjectileHit>();

            if (projectileHit != null && projectileHit.effects != null)
            {
                // Inserted at index 0, so this effect comes ahead of the projectile's other hit
                // effects in the list.
                projectileHit.effects.Insert(0, this);
            }

            ApplyVisuals();
        }

        private void ApplyVisuals()
        {
            var swapColor = new Color(1f, 0.54f, 0.12f, 1f);

            if (projectileHit != null)
            {
                projectileHit.projectileColor = swapColor;
            }

            var sprites = GetComponentsInChildren<SpriteRenderer>();
            foreach (var sr in sprites)
            {
                if (sr != null)
                    sr.color = swapColor;
            }

            var trails = GetComponentsInChildren<TrailRenderer>();
            foreach (var tr in trails)
            {
                if (tr != null)
                {
                    // The trail runs from the full swap color down to the same color at zero
                    // alpha.
                    tr.startColor = swapColor;

                    var transparent = new Color(swapColor.r, swapColor.g, swapColor.b, 0f);
                    tr.endColor = transparent;
                }
            }

            // SetTeamColor components are disabled, leaving the swap color set above in place.
            var setTeams = GetComponentsInChildren<SetTeamColor>();
            foreach (var st in setTeams)
            {
                st.enabled = false;
            }
        }

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Every path returns canContinue; the marker only decides whether a swap is sent.
            if (hasSwapped) return HasToReturn.canContinue;
            if (hit == null || hit.transform == null) return HasToReturn.canContinue;

            // Checks the hit object and then its parents, so a hit on a child collider still finds
            // the player.
            var target = hit.transform.GetComponent<Player>() ?? hit.transform.GetComponentInParent<Player>();
            if (target == null) return HasToReturn.canContinue;
            if (target.playerID == ownerPlayerID) return HasToReturn.canContinue;

            var attacker = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == ownerPlayerID);
            if (attacker == null) return HasToReturn.canContinue;
            if (attacker.data == null || attacker.data.dead) return HasToReturn.canContinue;
            if (target.data == null || target.data.dead) return HasToReturn.canContinue;

            // Only one client starts the swap: the local game in offline mode, otherwise the
            // client whose PhotonView owns the attacker. Online, an attacker with no view leaves
            // isMine false, and nothing happens.
            bool isMine = PhotonNetwork.OfflineMode;
            if (!isMine && attacker.data.view != null)
                isMine = attacker.data.view.IsMine;
            if (!isMine) return HasToReturn.canContinue;

            // The flag is set before sending, so this bullet cannot trigger twice. Positions are
            // read here and sent as six floats, so every client places both players at the same
            // coordinates instead of at its own view of them.
            hasSwapped = true;
            var swapAttackerPos = attacker.transform.position;
            var swapTargetPos = target.transform.position;
            // Offline there is no network to go through, so the RPC method is called directly.
            if (PhotonNetwork.OfflineMode)
            {
                RPC_DoSwap(ownerPlayerID, target.playerID,
                           swapAttackerPos.x, swapAttackerPos.y, swapAttackerPos.z,
                           swapTargetPos.x, swapTargetPos.y, swapTargetPos.z);
            }
            else
            {
                NetworkingManager.RPC(typeof(SwapBulletMarker), nameof(RPC_DoSwap), ownerPlayerID, target.playerID,
                                      swapAttackerPos.x, swapAttackerPos.y, swapAttackerPos.z,
                                      swapTargetPos.x, swapTargetPos.y, swapTargetPos.z);
            }

            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        public static void RPC_DoSwap(int attackerID, int targetID,
                                      float ax, float ay, float az,
                                      float tx, float ty, float tz)
        {
            var attacker  = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == attackerID);
            var victim    = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == targetID);

            // Checked again on each receiving client, since either player may be missing or dead
            // by the time the message arrives.
            if (attacker == null || victim == null) return;
            if (attacker.data.dead || victim.data.dead) return;

            Vector3 attackerStartPos = new Vector3(ax, ay, az);
            Vector3 victimStartPos   = new Vector3(tx, ty, tz);

            // Each player gets a 5-frame wall-ignore request and zeroed velocity before being
            // moved, so neither keeps the motion they had before the swap.
            var attackerCollision = attacker.GetComponent<PlayerCollision>();
            if (attackerCollision != null) attackerCollision.IgnoreWallForFrames(5);

            var attackerRb = attacker.GetComponent<Rigidbody2D>();
            if (attackerRb != null) attackerRb.velocity = Vector2.zero;

            // The attacker goes to the victim's sent position and the victim to the attacker's,
            // using the sent values rather than the current transforms.
            attacker.transform.position = victimStartPos;

            var victimCollision = victim.GetComponent<PlayerCollision>();
            if (victimCollision != null) victimCollision.IgnoreWallForFrames(5);

            var victimRb = victim.GetComponent<Rigidbody2D>();
            if (victimRb != null) victimRb.velocity = Vector2.zero;

            victim.transform.position = attackerStartPos;

            var swapColor = new Color(1f, 0.54f, 0.12f, 1f);

            // Effects are spawned at the starting spots. Each path runs from a player's old
            // position to their new one and is sized by that player's x scale.
            TeleportPlayerGhostEffect.Create(attacker, attackerStartPos);
            TeleportPlayerGhostEffect.Create(victim, victimStartPos);

            TeleportPathEffect.Create(attackerStartPos, victimStartPos, swapColor, attacker.transform.localScale.x, 0.45f, attacker);
            TeleportPathEffect.Create(victimStartPos, attackerStartPos, swapColor, victim.transform.localScale.x, 0.45f, victim);

            SpawnSwapWave(attacker, attackerStartPos, attacker.transform.localScale.x);
            SpawnSwapWave(victim, victimStartPos, victim.transform.localScale.x);
        }

        /// <summary>
        /// maxRadius scales with the player, so a scale of 1.5 gives a 3-unit wave. Passing owner
        /// lets the wave vanish early if that player dies.
        /// </summary>
        private static void SpawnSwapWave(Player owner, Vector3 position, float playerScale = 1f)
        {
            var go = new GameObject("SwapWave");
            go.transform.position = position;

            var wave = go.AddComponent<DiamondWaveEffect>();
            wave.owner = owner;
            wave.color  = new Color(1f, 0.54f, 0.12f, 1f);
            wave.maxRadius = 2f * playerScale;
        }
    }
}
