/*
 * Manages a temporary extra respawn for a player and the explosion tied to it. AddTempRespawn
 * raises the respawn counters at most once per second per player ID. TryConsumeRespawn and
 * HasActiveRespawn report and clear that extra life, and ClearTempRespawn takes back every respawn
 * added this round. MarkPendingExplosion arms DoExplosion to fire on the next revive; the
 * explosion hurts and pushes enemies in range and line of sight. The static cooldown maps are
 * keyed by player ID and outlive the component until ClearStaticData runs.
 */
using UnboundLib;
using UnityEngine;
using DalbeVel.Cards;
using DalbeVel.MonoBehaviors;

namespace DalbeVel.Effects
{
    public class PhoenixSurgeMono : MonoBehaviour
    {
        private static System.Collections.Generic.Dictionary<int, float> lastRespawnTimeByPlayer = new System.Collections.Generic.Dictionary<int, float>();

        private static System.Collections.Generic.Dictionary<int, float> lastTextTimeByPlayer = new System.Collections.Generic.Dictionary<int, float>();

        private Player player = null;

        private CharacterData data = null;
        private bool respawnAdded = false;
        /// <summary>
        /// Counts every respawn added since the last ClearTempRespawn, so respawns can later be
        /// lowered by the same amount.
        /// </summary>
        private int totalAddedThisRound = 0;
        private bool pendingExplosion = false;
        public const float ExplosionRadius = 10f;
        private const float COOLDOWN = 1f;

        private void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            if (!pendingExplosion) return;
            pendingExplosion = false;
            DoExplosion();
        }

        /// <summary>
        /// Reports 1 while an added respawn has not been consumed, and 0 otherwise.
        /// </summary>
        public int OurRemainingCount => respawnAdded ? 1 : 0;
    
        public void AddTempRespawn()
        {
            if (data?.stats == null || player == null) return;
    
            int playerID = player.playerID;
            float currentTime = Time.time;

            if (lastRespawnTimeByPlayer.TryGetValue(playerID, out float lastTime))
            {
                // Example for one player ID: a call at 10.0 s succeeds and one at 10.4 s is
                // dropped. A call at 11.0 s succeeds, because the stored time changes only on
                // success.
                if (currentTime - lastTime < COOLDOWN)
                {
                    return;
                }
            }

            lastRespawnTimeByPlayer[playerID] = currentTime;

            data.stats.respawns++;
            data.stats.remainingRespawns++;
            respawnAdded = true;
            totalAddedThisRound++;
        }
    
        public bool TryConsumeRespawn()
        {
            // Only the flag is cleared here; the stats counters stay as they are until
            // ClearTempRespawn.
            if (!respawnAdded) return false;
            respawnAdded = false;
            return true;
        }

        public bool HasActiveRespawn() => respawnAdded;

        public void MarkPendingExplosion() => pendingExplosion = true;
    
        public void ClearTempRespawn()
        {
            if (data?.stats == null) return;
            // Subtracts the round's total in one step, so three additions lower respawns by three.
            data.stats.respawns -= totalAddedThisRound;
            respawnAdded = false;
            totalAddedThisRound = 0;
            pendingExplosion = false;
        }
    
        public void ShowSurgeText()
        {
            if (player == null) return;
    
            int playerID = player.playerID;
            float currentTime = Time.time;

            if (lastTextTimeByPlayer.TryGetValue(playerID, out float lastTime))
            {
                if (currentTime - lastTime < COOLDOWN)
                {
                    return;
                }
            }

            lastTextTimeByPlayer[playerID] = currentTime;

            // The text appears half a unit above the player. It is throttled by its own per-ID
            // cooldown, separate from the respawn cooldown.
            Vector3 textPos = player.transform.position + new Vector3(0f, 0.5f, 0f);
            TextEffectPool<PhoenixSurgeTextEffect>.Show(textPos);
        }
    
        public void DoExplosion()
        {
            if (player == null)
            {
                return;
            }

            // The kamikaze visual is cosmetic and is rescaled to this explosion's radius by the
            // override. The damage below does not depend on it.
            var kamikazeVisual = KamikazeMono.kamikazeVisual;
            if (kamikazeVisual != null)
            {
                GameObject visual = Instantiate(kamikazeVisual, player.transform.position, Quaternion.identity);
                PhoenixSurgeVisualOverride.ApplyTo(visual);
            }

            Vector2 explosionPos = player.transform.position;
            var allPlayers = PlayerManager.instance.players.ToArray();

            foreach (var target in allPlayers)
            {
                // Skips every player on the owner's team, the owner included.
                if (target.teamID == player.teamID)
                {
                    continue;
                }

                float distance = Vector2.Distance(explosionPos, target.transform.position);
                bool canSee = PlayerManager.instance.CanSeePlayer(player.transform.position, target).canSee;

            // A target must be within 10 units and visible from the owner's position. An enemy 8
            // units away behind cover is unaffected.
            if (distance <= ExplosionRadius && canSee)
            {
                var healthHandler = target.GetComponent<HealthHandler>();
                if (healthHandler != null)
                {
                            // Deals 200 damage along Vector2.down, credited to the owner's weapon
                            // object, then applies a 12000 impulse pointing from the explosion
                            // centre toward the target.
                            healthHandler.TakeDamage(200f * Vector2.down, target.transform.position, player.data.weaponHandler.gameObject, player, true, false);
                            healthHandler.TakeForce((target.transform.position - (Vector3)explosionPos).normalized * 12000f, ForceMode2D.Impulse, true, false, 0.8f);
                        }
                    }
                }
            }
    
        /// <summary>
        /// Removes the revive handler added in Start.
        /// </summary>
        private void OnDestroy()
        {
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }
        }

        public static void ClearStaticData()
        {
            lastRespawnTimeByPlayer.Clear();
            lastTextTimeByPlayer.Clear();
        }
    }
}
