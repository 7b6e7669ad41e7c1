/*
 * Tracks a one-per-point temporary respawn for a player, granting and revoking it by changing the
 * respawns and remainingRespawns counts in the player's stats. Two flags hold the state for the
 * point: hasTempRespawn while the grant is held, and usedThisPoint once it has been spent or taken
 * back. usedThisPoint blocks any new grant until ClearPointState resets both. A static table of
 * times per player limits how often the revive text shows; every instance shares it until
 * ClearStaticData empties it.
 */
using System.Collections.Generic;
using DalbeVel.Effects;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class VeilbornMono : MonoBehaviour
    {
        private Player player;
        private CharacterData data;
        
        private bool hasTempRespawn;
        private bool usedThisPoint;

        private const float TextCooldown = 1f;
        
        /// <summary>
        /// The key is playerID, the value is the Time.time of the last text shown.
        /// </summary>
        private static readonly Dictionary<int, float> LastTextTimeByPlayer = new();

        public int OurRemainingCount => hasTempRespawn ? 1 : 0;
        
        public bool HasActiveRespawn => hasTempRespawn;

        public bool UsedThisPoint => usedThisPoint;

        private void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        public void AddTempRespawn()
        {
            EnsureReferences();
            // A grant is refused while one is held or after one was used this point, so at most
            // one extra respawn is added per point.
            if (data?.stats == null || hasTempRespawn || usedThisPoint)
                return;

            data.stats.respawns++;
            data.stats.remainingRespawns++;
            hasTempRespawn = true;
        }

        public void RemoveTempRespawn()
        {
            EnsureReferences();
            usedThisPoint = true;
            
            // usedThisPoint is set even when nothing is held, so a later AddTempRespawn in the
            // same point is refused.
            if (data?.stats == null || !hasTempRespawn) return;
            
            data.stats.respawns = Mathf.Max(0, data.stats.respawns - 1);
            data.stats.remainingRespawns = Mathf.Max(0, data.stats.remainingRespawns - 1);
            hasTempRespawn = false;
        }

        /// <summary>
        /// Unlike RemoveTempRespawn, this lowers only respawns and leaves remainingRespawns as it
        /// is.
        /// </summary>
        public void ConsumeRespawn()
        {
            EnsureReferences();
            usedThisPoint = true;

            if (data?.stats == null || !hasTempRespawn) 
                return;
            
            data.stats.respawns = Mathf.Max(0, data.stats.respawns - 1);
            hasTempRespawn = false;
        }

        public void MarkUsed() => usedThisPoint = true;
        
        public void ShowReviveText()
        {
            EnsureReferences();
            if (player == null) return;
            
            int id = player.playerID;
            float now = Time.time;

            // For example, after text at t=10.0, a call at 10.6 returns early and a call at 11.0
            // shows it again.
            if (LastTextTimeByPlayer.TryGetValue(id, out float lastTime) && now - lastTime < TextCooldown)
                return;
            
            LastTextTimeByPlayer[id] = now;
            TextEffectPool<VeilbornTextEffect>.Show(player.transform.position + new Vector3(0, 0.55f, 0));
        }

        public void ClearPointState()
        {
            EnsureReferences();
            // A grant still held is undone with the counts clamped at zero, then both flags are
            // cleared for the next point.
            if (data?.stats != null && hasTempRespawn)
            {
                data.stats.respawns = Mathf.Max(0, data.stats.respawns - 1);
                data.stats.remainingRespawns = Mathf.Max(0, data.stats.remainingRespawns - 1);
            }

            hasTempRespawn = false;
            usedThisPoint = false;
        }
        
        /// <summary>
        /// The public methods can be called before Start has run, so the references are looked up
        /// on demand.
        /// </summary>
        private void EnsureReferences()
        {
            if (player == null) player = GetComponent<Player>();
            if (data == null) data = GetComponent<CharacterData>();
        }

        public static void ClearStaticData()
        {
            LastTextTimeByPlayer.Clear();
        }
    }
}
