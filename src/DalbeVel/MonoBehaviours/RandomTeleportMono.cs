/*
 * Lets a player teleport to a random clear spot on screen when they block. Initialize must be
 * called first: it subscribes to the block's BlockAction, to the point-start hook and to the
 * revive action, and Cleanup removes all three. On a Default block that is ready and owned locally
 * (or played offline), a safe point is searched for within the camera view and the move goes
 * through RPCA_Teleport, directly offline or by NetworkingManager.RPC online. A 4-second cooldown
 * ticks down in Update, pauses while the player is dead, and is cleared on revive and at each
 * point start. The cooldown UI exists only for the owning client.
 */
using HarmonyLib;
using DalbeVel.Effects;
using Photon.Pun;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.GameModes;
using CooldownUILib;
using UnityEngine;

namespace DalbeVel.MonoBehaviours
{
    public class RandomTeleportMono : MonoBehaviour
    {
        private Player player;
        private Block block;
        private CharacterData data;
        /// <summary>
        /// cooldownRemaining counts down from TELEPORT_COOLDOWN only while isReady is false, and is
        /// zero otherwise.
        /// </summary>
        private float cooldownRemaining = 0f;
        private bool isReady = true;
        private const float TELEPORT_COOLDOWN = 4f;
        /// <summary>
        /// The number of random positions tried per block before giving up.
        /// </summary>
        private readonly int maxAttempts = 100;
        private System.Action<BlockTrigger.BlockTriggerType> blockAction;
        private CooldownUI cooldownUI;

        public void Initialize(Player player, Block block)
        {
            this.player = player;
            this.block = block;
            this.data = player.data;

            // The delegate is stored so that Cleanup can unsubscribe the same instance.
            blockAction = new System.Action<BlockTrigger.BlockTriggerType>(OnBlock);
            this.block.BlockAction += blockAction;

            if (data.view.IsMine)
            {
                // Non-owners never create the UI, so cooldownUI stays null and the ?. calls and
                // UpdateUI skip it.
                cooldownUI = CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("T", new Color(1f, 0.36f, 0.8f));
            }

            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointStart);

            // OnRevive fires when a player is brought back from the dead.
            // Subscribe to it on the health handler so we can reset cooldown state.
            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            // A dead player who comes back should be able to use the ability again immediately
            ResetState();
        }

        private System.Collections.IEnumerator OnPointStart(IGameModeHandler gm)
        {
            // A new round always starts with the ability ready, regardless of revive status
            ResetState();
            yield break;
        }

        private void ResetState()
        {
            cooldownRemaining = 0f;
            isReady = true;
            cooldownUI?.Hide();
        }

        /// <summary>
        /// Also called from OnDestroy, so it may run twice, and it unsubscribes whatever is still
        /// attached each time.
        /// </summary>
        public void Cleanup()
        {
            if (block != null && blockAction != null)
            {
                block.BlockAction -= blockAction;
            }
            GameModeManager.RemoveHook(GameModeHooks.HookPointStart, OnPointStart);

            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            if (cooldownUI != null)
            {
                Object.Destroy(cooldownUI.gameObject);
            }
        }

        private void OnDestroy()
        {
            // OnDestroy acts as a safety net in case Cleanup() wasn't called explicitly
            Cleanup();
        }

        private void Update()
        {
            if (player == null || data == null) return;

            // Don't do anything while the player is dead
            if (data.dead)
            {
                cooldownUI?.Hide();
                return;
            }

            if (!isReady)
            {
                cooldownRemaining -= Time.deltaTime;
                if (cooldownRemaining <= 0f)
                {
                    cooldownRemaining = 0f;
                    isReady = true;
                }
            }

            if (data.view.IsMine)
            {
                UpdateUI();
            }
        }

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            if (!isReady && cooldownRemaining > 0f)
            {
                cooldownUI.ShowCooldown(cooldownRemaining, TELEPORT_COOLDOWN);
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (trigger != BlockTrigger.BlockTriggerType.Default)
            {
                return;
            }

            if (!isReady) return;
            if (player == null || data == null || data.dead) return;
            // Only the owning client starts a teleport online, so the destination is chosen once
            // and shared by RPC.
            if (!player.data.view.IsMine && !PhotonNetwork.OfflineMode) return;

            Vector2? safePoint = FindSafeTeleportPoint();
            if (!safePoint.HasValue)
            {
                return;
            }

            // The cooldown starts before the RPC is sent, so repeated blocks during the round trip
            // are rejected by the isReady check.
            isReady = false;
            cooldownRemaining = TELEPORT_COOLDOWN;

            if (PhotonNetwork.OfflineMode)
            {
                RPCA_Teleport(player.playerID, safePoint.Value.x, safePoint.Value.y);
            }
            else
            {
                NetworkingManager.RPC(typeof(RandomTeleportMono), nameof(RPCA_Teleport), player.playerID, safePoint.Value.x, safePoint.Value.y);
            }
        }

        private Vector2? FindSafeTeleportPoint()
        {
            // orthographicSize is the half-height, and the width reuses the already-scaled
            // halfHeight, so the box covers 85% of the view vertically and 72.25% horizontally.
            // With size 20 and a 16:9 aspect, that is ±17 by about ±25.7.
            float halfHeight = Camera.main.orthographicSize * 0.85f;
            float halfWidth = halfHeight * Camera.main.aspect * 0.85f;
            Vector3 center = Camera.main.transform.position;

            for (int i = 0; i < maxAttempts; i++)
            {
                Vector2 candidate = new Vector2(
                    center.x + UnityEngine.Random.Range(-halfWidth, halfWidth),
                    center.y + UnityEngine.Random.Range(-halfHeight, halfHeight)
                );

                if (IsPointSafe(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        private bool IsPointSafe(Vector2 point)
        {
            // A point counts as safe only if no collider on the Default or IgnorePlayer layers
            // lies within 1.2 units of it.
            float radius = 1.2f;

            // Only check for walls and static objects, not other players
            Collider2D hit = Physics2D.OverlapCircle(point, radius, LayerMask.GetMask("Default", "IgnorePlayer"));
            if (hit != null) return false;

            return true;
        }

        /// <summary>
        /// A linear scan by playerID that returns null if no player matches.
        /// </summary>
        private static Player GetPlayerWithID(int playerID)
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.playerID == playerID)
                {
                    return p;
                }
            }
            return null;
        }

        [UnboundRPC]
        public static void RPCA_Teleport(int playerID, float x, float y)
        {
            Player targetPlayer = GetPlayerWithID(playerID);
            if (targetPlayer == null) return;
            // Don't teleport dead players — safety check in case something slips through
            if (targetPlayer.data.dead) return;

            Vector2 destination = new Vector2(x, y);
            Vector3 origin = targetPlayer.transform.position;

            PlayerCollision collision = targetPlayer.GetComponent<PlayerCollision>();
            if (collision != null)
            {
                // Walls are ignored for two frames around the position change.
                collision.IgnoreWallForFrames(2);
            }

            PlayerVelocity velocity = targetPlayer.data.playerVel;
            if (velocity != null)
            {
                // The private velocity field is zeroed through reflection, so the player arrives
                // at rest.
                velocity.SetFieldValue("velocity", Vector2.zero);
            }

            // origin was captured before this move, so the ghost and path effects span from the
            // old position to the new one.
            targetPlayer.transform.position = destination;

            TeleportPlayerGhostEffect.Create(targetPlayer, origin);
            TeleportPathEffect.Create(
                origin,
                destination,
                new Color(1f, 0.36f, 0.8f, 1f),
                targetPlayer.transform.localScale.x,
                0.45f,
                targetPlayer
            );
        }
    }
}
