using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using System;

namespace DalbeVel.Effects
{
    #region DancerMono
    /// <summary>
    /// This holds the stack-based chance to dodge an incoming attack.
    /// </summary>
    public class DancerMono : MonoBehaviour
    {
        public int stackCount = 1;
        private Player player;

        // Dodge chance formula constants
        private const float BASE_DODGE_CHANCE = 0.15f;
        private const float DODGE_CHANCE_PER_STACK = 0.15f;
        private const float MAX_DODGE_CHANCE = 0.6f; // 60% cap

        void Start()
        {
            player = GetComponent<Player>();
            GameModeManager.AddHook("PointStart", OnPointStart);
        }

        void OnDestroy()
        {
            GameModeManager.RemoveHook("PointStart", OnPointStart);
        }

        IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetForNewRound();
            yield break;
        }

        /// <summary>
        /// Calculates current dodge chance based on stacks (Formula: Base + (Stacks - 1) * Bonus)
        /// </summary>
        public float GetDodgeChance()
        {
            // 1 stack gives 15%, 2 give 30%, and 4 or more give the 60% cap. 0 stacks give 0%.
            float chance = BASE_DODGE_CHANCE + (stackCount - 1) * DODGE_CHANCE_PER_STACK;
            return Mathf.Min(chance, MAX_DODGE_CHANCE);
        }

        /// <summary>
        /// Attempts to dodge an attack.
        /// </summary>
        /// <returns>True if dodge successful, false otherwise.</returns>
        public bool TryDodge()
        {
            if (!CanDodge()) return false;

            // Roll random 0.0 - 1.0
            float roll = UnityEngine.Random.value;
            float chance = GetDodgeChance();

            // The comparison is strict, so a chance of 0 or below never dodges.
            return roll < chance;
        }

        /// <summary>
        /// Check if player data is valid for dodging.
        /// </summary>
        public bool CanDodge()
        {
            if (player == null) return false;
            if (player.data == null) return false;
            if (player.data.health <= 0f) return false;
            if (player.data.dead) return false;
            if (!player.gameObject.activeInHierarchy) return false;
            return true;
        }

        public void ResetForNewRound()
        {
            // No per-round state needed — dodge chance is computed from stackCount only.
        }
        
        public void ShowMissText()
        {
            // No text is shown for dead or inactive players.
            if (!CanDodge()) return;
            
            Vector3 pos = player.transform.position + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 0.5f, 0f);
            TextEffectPool<MissTextEffect>.Show(pos);
        }

        public void AddStack() => stackCount++;
        /// <summary>
        /// There is no lower bound, so stackCount can reach 0 or below.
        /// </summary>
        public void RemoveStack() => stackCount--;
    }
    #endregion

    #region DeathDefyMono -
    /// <summary>
    /// This grants temporary respawns and rolls a per-round revive chance that halves with each
    /// respawn used.
    /// </summary>
    public class DeathDefyMono : MonoBehaviour
    {
        public int stackCount = 1;
        
        private Player player = null;
        private CharacterData data = null;
        
        // Respawns we granted that have not been used yet
        private int remainingDeathDefyRespawns = 0; 

        // State
        private int totalAddedThisRound = 0; // Respawns we added to stats
        /// <summary>
        /// -1 means unset. GetReviveChance fills it in with the base chance when first needed.
        /// </summary>
        private float currentRoundChance = -1f; // SHARED chance for current round
        private bool hasRolledThisRound = false;
        
        // Phoenix Feather rate limit
        private float lastPhoenixRollTime = -999f;
        private const float PHOENIX_ROLL_COOLDOWN = 2f;
        
        private const float COOLDOWN = 1f;
        
        // Revive formula constants
        private const float BASE_REVIVE_CHANCE = 0.2f;
        private const float REVIVE_CHANCE_PER_STACK = 0.2f;
        private const float MAX_REVIVE_CHANCE = 0.6f;
        
        // Phoenix Feather chance reduction: each additional respawn uses half chance of previous
        private const float RESPAWN_CHANCE_REDUCTION_FACTOR = 2f;
        public int OurRemainingCount => remainingDeathDefyRespawns;
        
        // State tracking
        private static Dictionary<int, float> lastTextTimeByPlayer = new Dictionary<int, float>();
        /// <summary>
        /// These static maps are keyed by playerID and shared by all instances. They outlive any
        /// single component until ClearStaticData runs.
        /// </summary>
        private static Dictionary<int, float> lastRespawnTimeByPlayer = new Dictionary<int, float>();

        void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        private float GetBaseChance()
        {
            // 1 stack gives 20%, 2 give 40%, and 3 or more give 60%.
            return Mathf.Min(BASE_REVIVE_CHANCE + (stackCount - 1) * REVIVE_CHANCE_PER_STACK, MAX_REVIVE_CHANCE);
        }

        public float GetReviveChance()
        {
            if (currentRoundChance < 0f)
            {
                 // Initialize if not done (safety)
                 currentRoundChance = GetBaseChance();
            }
            return currentRoundChance;
        }

        /// <summary>
        /// Rolls the revive chance once per round.
        /// </summary>
        public bool TryRollReviveOnBattleStart()
        {
            if (hasRolledThisRound)
            {
                return false; // Already rolled this round
            }
            
            hasRolledThisRound = true;
            // Battle start recomputes the base chance, which discards any halving from earlier
            // rolls.
            currentRoundChance = GetBaseChance();
            
            return RollRevive("BattleStart");
        }

        /// <summary>
        /// Consumes one of our respawns and rolls the reduced revive chance.
        /// </summary>
        public bool TryProcessDeathDefyRespawn()
        {
            if (!HasDeathDefyRespawns())
            {
                return false;
            }

            // Consume a respawn from our pool
            remainingDeathDefyRespawns--;
            
            // Phoenix Feather rate limit: only roll once per 2 seconds on death
            float now = UnityEngine.Time.time;
            if (now - lastPhoenixRollTime < PHOENIX_ROLL_COOLDOWN)
            {
                return false;
            }
            
            lastPhoenixRollTime = now;

            // Halve chance for each modded respawn
            currentRoundChance /= RESPAWN_CHANCE_REDUCTION_FACTOR;

            return RollRevive("PhoenixDeath");
        }
        
        /// <summary>
        /// Returns true if player has unused Death Defy respawns.
        /// </summary>
        public bool HasDeathDefyRespawns() => remainingDeathDefyRespawns > 0;
        
        private bool RollRevive(string source)
        {
            float reviveChance = GetReviveChance();
            // The integer roll is 0 to 99. A chance of 0.2 gives 20, so rolls 0 to 19 succeed.
            int randomRoll = UnityEngine.Random.Range(0, 100); // 0-99
            int chanceInt = Mathf.RoundToInt(reviveChance * 100);
            
            bool success = randomRoll < chanceInt;
            
            return success;
        }

        public void AddTempRespawn()
        {
            if (data?.stats == null || player == null) return;
            
            int pID = player.playerID;
            float now = UnityEngine.Time.time;

            // Soft internal cooldown to prevent multi-hit protection
            if (lastRespawnTimeByPlayer.TryGetValue(pID, out float lastRespawn) && now - lastRespawn < COOLDOWN)
            {
                return;
            }
            lastRespawnTimeByPlayer[pID] = now;

            data.stats.respawns++;
            data.stats.remainingRespawns++;
            remainingDeathDefyRespawns++;
            // totalAddedThisRound records how many respawns this component added, so
            // ClearTempRespawns can subtract them.
            totalAddedThisRound++;
        }

        public void ClearTempRespawns()
        {
            if (data?.stats == null) return;
            data.stats.respawns -= totalAddedThisRound;
            remainingDeathDefyRespawns = 0;
            totalAddedThisRound = 0;
            hasRolledThisRound = false;
            // Setting -999 keeps the first roll of the next round from being rate-limited.
            lastPhoenixRollTime = -999f;

            // Reset the chance at the end of the round to ensure a fresh start
            currentRoundChance = -1f;
        }

        public void ShowReviveText()
        {
            if (player == null) return;
            
            int pID = player.playerID;
            float now = UnityEngine.Time.time;

            // Check cooldown for this player
            if (lastTextTimeByPlayer.TryGetValue(pID, out float lastTime) && now - lastTime < COOLDOWN)
            {
                return;
            }

            // Update cooldown
            lastTextTimeByPlayer[pID] = now;
            
            Vector3 pos = player.transform.position + new Vector3(0, 0.5f, 0);
            TextEffectPool<ReviveTextEffect>.Show(pos);
        }
        
        public void AddStack() => stackCount++;
        public void RemoveStack() => stackCount--;
        
        // Call this when game state is cleared to prevent stale data
        public static void ClearStaticData()
        {
            lastTextTimeByPlayer.Clear();
            lastRespawnTimeByPlayer.Clear();
        }
    }
    #endregion
}
