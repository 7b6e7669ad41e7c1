/*
 * Adds up the respawns still held by four mod respawn components on a player, then compares that
 * sum with the game's own remaining-respawn stat to tell whether one of these components' respawns
 * has just been spent.
 */
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnityEngine;

namespace DalbeVel.Patches
{
    public static class ModRespawnTracker
    {
        /// <summary>
        /// A component the player lacks adds nothing. For example, a Veilborn count of 1 plus a
        /// DeathDefy count of 2 gives 3.
        /// </summary>
        public static int GetOurRemainingRespawns(Player player)
        {
            int count = 0;
            var phoenixSurge = player.GetComponent<PhoenixSurgeMono>();
            if (phoenixSurge != null)
            {
                count += phoenixSurge.OurRemainingCount;
            }
            var mono = player.GetComponent<VeilbornMono>();
            if (mono != null)
            {
                count += mono.OurRemainingCount;
            }
            var phoenix = player.GetComponent<Phoenix20Mono>();
            if (phoenix != null)
            {
                count += phoenix.OurRemainingCount;
            }
            var deathDefy = player.GetComponent<DeathDefyMono>();
            if (deathDefy != null)
            {
                count += deathDefy.OurRemainingCount;
            }
            return count;
        }

        public static bool WasOurRespawnConsumed(Player player)
        {
            if (player == null || player.data == null || player.data.stats == null)
                return false;

            int remaining = player.data.stats.remainingRespawns;
            int ourRemaining = GetOurRemainingRespawns(player);

            // True when the game's count has dropped below our total. For example, a stat of 0
            // against our 1 returns true. A null player, data or stats also returns false.
            return remaining < ourRemaining;
        }
    }
}
