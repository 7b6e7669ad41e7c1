using System;
using System.Collections.Generic;
using DalbeVel.Effects;
using ModdingUtils.Extensions;

namespace DalbeVel
{
    /// <summary>
    /// Helper class for Rollback unlock condition
    /// Unlocks when player has Backtrack effect
    /// </summary>
    public static class RollbackHelper
    {
        /// <summary>
        /// Check if player has Backtrack
        /// </summary>
        public static bool HasBacktrack(Player player)
        {
            if (player == null) return false;

            // Check for BacktrackMono component
            BacktrackMono backtrackMono = player.gameObject.GetComponent<BacktrackMono>();
            // Only the BacktrackMono component is checked, with no card-count fallback.
            if (backtrackMono != null) return true;

            return false;
        }

        /// <summary>
        /// Check unlock condition for Rollback: has Backtrack
        /// </summary>
        public static void CheckUnlockRollback(Player player)
        {
            if (player == null) return;

            // Edits to this list act on the player's stored blacklist. This method only removes
            // the category.
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            bool hasBacktrack = HasBacktrack(player);

            if (hasBacktrack)
            {
                // Player has Backtrack, remove category from blacklist (unlock the option)
                if (blacklist.Contains(DalbeVel.RollbackCategory))
                {
                    blacklist.Remove(DalbeVel.RollbackCategory);
                }
            }
        }

        /// <summary>
        /// Lock Rollback
        /// This is called when removing Backtrack card or trying to select Rollback
        /// </summary>
        public static void CheckLockRollback(Player player)
        {
            // Unlocking again after this takes a later CheckUnlockRollback call.
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;

            // Always lock the category, even if player has multiple stacks
            if (!blacklist.Contains(DalbeVel.RollbackCategory))
            {
                blacklist.Add(DalbeVel.RollbackCategory);
            }
        }

        /// <summary>
        /// Lock Rollback when removing a stack, only if it is the last stack
        /// </summary>
        public static void CheckLockRollbackOnStackRemove(Player player, bool isLastStack)
        {
            // Whether this is the last stack is decided entirely by the caller. No card count is
            // consulted here.
            if (player == null) return;
            
            // Only lock if this is the last stack (Backtrack will be completely removed)
            if (!isLastStack) return; // Not the last stack, Backtrack MonoBehaviour will still exist
            
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            
            // This is the last stack, lock the Rollback category
            if (!blacklist.Contains(DalbeVel.RollbackCategory))
            {
                // The guard keeps the category listed at most once, so one Remove unlocks it.
                blacklist.Add(DalbeVel.RollbackCategory);
            }
        }
    }
}
