/*
 * Grants a player at most one extra respawn and keeps the game's two respawn counters in step with
 * it. AddBonusRespawn raises both respawns and remainingRespawns once and sets the flag.
 * ConsumeBonusRespawn is for a bonus that was used, and lowers only respawns. ClearPointState
 * takes an unused bonus back out of both counters. Each method looks up CharacterData when it
 * runs, so calls made before Start still work.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class Phoenix20Mono : MonoBehaviour
    {
        private CharacterData data;

        private bool hasBonusRespawn;

        public bool HasBonusRespawn => hasBonusRespawn;

        /// <summary>
        /// 1 while the bonus is held and not yet spent, else 0.
        /// </summary>
        public int OurRemainingCount => hasBonusRespawn ? 1 : 0;

        private void Start()
        {
            EnsureReferences();
        }

        public void AddBonusRespawn()
        {
            EnsureReferences();
            // With no stats, or with a bonus already held, nothing changes, so repeated calls
            // cannot stack. One call turns 1/1 respawns into 2/2.
            if (data?.stats == null || hasBonusRespawn)
                return;

            data.stats.respawns++;
            data.stats.remainingRespawns++;
            hasBonusRespawn = true;
        }

        public void ConsumeBonusRespawn()
        {
            EnsureReferences();
            if (data?.stats == null || !hasBonusRespawn)
                return;

            // The game has already taken this respawn from remainingRespawns.
            data.stats.respawns = Mathf.Max(0, data.stats.respawns - 1);
            hasBonusRespawn = false;
        }

        public void ClearPointState()
        {
            EnsureReferences();
            if (data?.stats != null && hasBonusRespawn)
            {
                // An unused bonus still sits in both counters, so 2/2 goes back to 1/1. Mathf.Max
                // keeps each counter at zero or above, and the flag clears either way.
                data.stats.respawns = Mathf.Max(0, data.stats.respawns - 1);
                data.stats.remainingRespawns = Mathf.Max(0, data.stats.remainingRespawns - 1);
            }

            hasBonusRespawn = false;
        }

        private void EnsureReferences()
        {
            if (data == null) data = GetComponent<CharacterData>();
        }
    }
}
