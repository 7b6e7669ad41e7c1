using System;
using System.Collections.Generic;
using DalbeVel.MonoBehaviors;
using UnityEngine;
using ModdingUtils.Extensions;

namespace DalbeVel
{
    /// <summary>
    /// Helper class for Gravity Surge unlock condition:
    /// Unlocks when player has Planet card (GravityFieldMono)
    /// </summary>
    public static class GravitySurgeHelper
    {
        /// <summary>
        /// Check if player has Planet (GravityFieldMono component)
        /// </summary>
        public static bool HasPlanet(Player player)
        {
            if (player == null) return false;

            // Check for GravityFieldMono component (Planet's component)
            MonoBehaviour[] components = player.gameObject.GetComponents<MonoBehaviour>();
            foreach (var comp in components)
            {
                // The type is matched by name string. If GravityFieldMono is renamed, only the
                // card-name fallback is left.
                if (comp != null && comp.GetType().Name == "GravityFieldMono") return true;
            }

            // Also check via CardCheck
            return CardCheck.HasCardFromAllowedMods(player, "Planet");
        }

        /// <summary>
        /// Check unlock condition for Gravity Surge: has Planet
        /// </summary>
        public static void CheckUnlockGravitySurge(Player player)
        {
            if (player == null) return;

            // Edits to this list act on the player's stored blacklist. This method only removes,
            // never adds.
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            bool hasGravity = HasPlanet(player);

            if (hasGravity)
            {
                // Player has Planet, remove category from blacklist (unlock the option)
                if (blacklist.Contains(DalbeVel.GravitySurgeCategory))
                {
                    blacklist.Remove(DalbeVel.GravitySurgeCategory);
                }
            }
            // If Planet is missing, the category remains blacklisted (option doesn't appear)
        }

        /// <summary>
        /// Lock Gravity Surge
        /// This is called when trying to select Gravity Surge or when removing Planet card
        /// </summary>
        public static void CheckLockGravitySurge(Player player)
        {
            // This locks without checking whether Planet is still held. Unlocking again takes a
            // later CheckUnlockGravitySurge call.
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;

            // Ensure the category is blacklisted
            if (!blacklist.Contains(DalbeVel.GravitySurgeCategory))
            {
                blacklist.Add(DalbeVel.GravitySurgeCategory);
            }
        }

        /// <summary>
        /// Lock Gravity Surge when a Planet stack is removed and it is the last one
        /// </summary>
        public static void CheckLockGravitySurgeOnStackRemove(Player player, bool isLastStack)
        {
            // The decision comes from counting Planet cards from allowed mods. Counts of 0 and 1
            // both lock the category.
            if (player == null) return;

            // Planet gives GravityFieldMono.
            int gravityCount = CardCheck.AmountFromAllowedMods(player, "Planet");
            // If there are more stacks (gravityCount > 1), the MonoBehaviour may remain
            if (gravityCount > 1)
            {
                // Multiple stacks exist, MonoBehaviour may remain, don't lock
                return;
            }
            
            // This is the last stack (gravityCount <= 1), lock the category
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            // The guard keeps the category listed at most once, so one Remove unlocks it.
            if (!blacklist.Contains(DalbeVel.GravitySurgeCategory))
            {
                blacklist.Add(DalbeVel.GravitySurgeCategory);
            }
        }
    }
}
