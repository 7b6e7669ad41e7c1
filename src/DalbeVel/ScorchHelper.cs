using System;
using System.Collections.Generic;
using DalbeVel.MonoBehaviors;
using UnityEngine;
using ModdingUtils.Extensions;

namespace DalbeVel
{
    /// <summary>
    /// Helper class for Scorch unlock condition:
    /// Unlocks when player has Blazing Trail card (BlazingTrailEffect)
    /// </summary>
    public static class ScorchHelper
    {
        /// <summary>
        /// Check if player has Blazing Trail (BlazingTrailEffect component)
        /// </summary>
        public static bool HasBlazingTrail(Player player)
        {
            if (player == null) return false;

            // Check for BlazingTrailEffect component
            MonoBehaviour[] components = player.gameObject.GetComponents<MonoBehaviour>();
            foreach (var comp in components)
            {
                // The type is matched by name string. If BlazingTrailEffect is renamed, only the
                // card-name fallback is left.
                if (comp != null && comp.GetType().Name == "BlazingTrailEffect") return true;
            }

            // Also check via CardCheck
            return CardCheck.HasCardFromAllowedMods(player, "Blazing Trail");
        }

        /// <summary>
        /// Check unlock condition for Scorch: has Blazing Trail
        /// </summary>
        public static void CheckUnlockScorch(Player player)
        {
            if (player == null) return;

            // Edits to this list act on the player's stored blacklist. This method only removes,
            // never adds.
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            bool hasBlazingTrail = HasBlazingTrail(player);

            if (hasBlazingTrail)
            {
                // Player has Blazing Trail, remove category from blacklist (unlock the option)
                if (blacklist.Contains(DalbeVel.ScorchCategory))
                {
                    blacklist.Remove(DalbeVel.ScorchCategory);
                }
            }
            // If Blazing Trail is missing, the category remains blacklisted (option doesn't appear)
        }

        /// <summary>
        /// Lock Scorch
        /// This is called when trying to select Scorch or when removing Blazing Trail card
        /// </summary>
        public static void CheckLockScorch(Player player)
        {
            // Unlocking again after this takes a later CheckUnlockScorch call, even if Blazing
            // Trail is still held.
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            
            // Always lock when called: ensure the category is blacklisted
            if (!blacklist.Contains(DalbeVel.ScorchCategory))
            {
                blacklist.Add(DalbeVel.ScorchCategory);
            }
        }

        /// <summary>
        /// Lock Scorch when a Blazing Trail stack is removed and it is the last one
        /// </summary>
        public static void CheckLockScorchOnStackRemove(Player player, bool isLastStack)
        {
            if (player == null) return;

            // The lock decision comes from counting Blazing Trail cards from allowed mods. Counts
            // of 0 and 1 both lock.
            int blazingTrailCount = CardCheck.AmountFromAllowedMods(player, "Blazing Trail");
            // If there are more stacks (blazingTrailCount > 1), the MonoBehaviour may remain
            if (blazingTrailCount > 1)
            {
                // Multiple stacks exist, MonoBehaviour may remain, don't lock
                return;
            }

            // This is the last stack (blazingTrailCount <= 1), lock the category
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            
            // The guard keeps the category listed at most once, so one Remove in CheckUnlockScorch
            // unlocks it.
            if (!blacklist.Contains(DalbeVel.ScorchCategory))
            {
                blacklist.Add(DalbeVel.ScorchCategory);
            }
        }
    }
}
