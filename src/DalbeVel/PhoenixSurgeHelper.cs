using System;
using System.Collections.Generic;
using DalbeVel.MonoBehaviors;
using UnityEngine;
using ModdingUtils.Extensions;

namespace DalbeVel
{
    /// <summary>
    /// Helper class for Phoenix Surge unlock condition:
    /// Unlocks when player has Kamikaze (KamikazeMono)
    /// </summary>
    public static class PhoenixSurgeHelper
    {
        /// <summary>
        /// Check if player has Kamikaze
        /// </summary>
        public static bool HasKamikaze(Player player)
        {
            if (player == null) return false;
            
            // Only the component is checked, with no card-name fallback. Kamikaze counts only
            // while KamikazeMono is on the player's GameObject.
            KamikazeMono kamikaze = player.gameObject.GetComponent<KamikazeMono>();
            return kamikaze != null;
        }

        /// <summary>
        /// Check unlock condition for Phoenix Surge: has Kamikaze
        /// </summary>
        public static void CheckUnlockPhoenixSurge(Player player)
        {
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            bool hasKamikaze = HasKamikaze(player);

            // This method only removes the category. Without Kamikaze, the blacklist is left as it
            // was.
            if (hasKamikaze)
            {
                // Player has Kamikaze, remove category from blacklist (unlock the option)
                if (blacklist.Contains(DalbeVel.PhoenixSurgeCategory))
                {
                    blacklist.Remove(DalbeVel.PhoenixSurgeCategory);
                }
            }
        }

        /// <summary>
        /// Lock Phoenix Surge
        /// This is called when trying to select Phoenix Surge or when removing Kamikaze
        /// </summary>
        public static void CheckLockPhoenixSurge(Player player)
        {
            // This locks without checking whether Kamikaze is still present. Unlocking again takes
            // a later CheckUnlockPhoenixSurge call.
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;

            // Ensure option is blocked
            if (!blacklist.Contains(DalbeVel.PhoenixSurgeCategory))
            {
                blacklist.Add(DalbeVel.PhoenixSurgeCategory);
            }
        }
    }
}
