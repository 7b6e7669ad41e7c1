using System;
using System.Collections.Generic;
using DalbeVel.MonoBehaviors;
using UnityEngine;
using ModdingUtils.Extensions;

namespace DalbeVel
{
    /// <summary>
    /// Helper class for Arc unlock condition:
    /// Unlocks when player has both Thunder Core and Planet cards
    /// </summary>
    public static class ArcFieldHelper
    {
        /// <summary>
        /// Check if player has Thunder Core (ElectricBulletEffect component)
        /// </summary>
        public static bool HasThunderCore(Player player)
        {
            // Each check below reads the player's GameObject, so a null player counts as having
            // neither card and nothing is locked or unlocked.
            if (player == null) return false;

            // Check for ElectricBulletEffect component (Thunder Core's component)
            MonoBehaviour[] components = player.gameObject.GetComponents<MonoBehaviour>();
            foreach (var comp in components)
            {
                // The type is matched by name string, not by type. A rename of that class makes
                // this never match, and only the card-name fallback below is left.
                if (comp != null && comp.GetType().Name == "ElectricBulletEffect") return true;
            }

            // Also check via CardCheck
            return CardCheck.HasCardFromAllowedMods(player, "Thunder Core");
        }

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
                if (comp != null && comp.GetType().Name == "GravityFieldMono") return true;
            }

            // Also check via CardCheck
            return CardCheck.HasCardFromAllowedMods(player, "Planet");
        }

        /// <summary>
        /// Check unlock condition for Arc: has both Thunder Core and Planet
        /// </summary>
        public static void CheckUnlockArcField(Player player)
        {
            if (player == null) return;

            // Remove and Add on this list change the player's stored blacklist directly. Nothing
            // is copied back afterwards.
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            bool hasThunderCore = HasThunderCore(player);
            bool hasPlanet = HasPlanet(player);

            // This method only ever removes the category. A player missing either card keeps
            // whatever state the blacklist already had.
            if (hasThunderCore && hasPlanet)
            {
                // Player has both, remove category from blacklist (unlock the option)
                if (blacklist.Contains(DalbeVel.ArcFieldCategory))
                {
                    blacklist.Remove(DalbeVel.ArcFieldCategory);
                }
            }
            // If one is missing, the category remains blacklisted (option doesn't appear)
        }

        /// <summary>
        /// Check and lock Arc if player loses Thunder Core or Planet
        /// This is called when trying to select Arc or when removing one of the conditions
        /// </summary>
        public static void CheckLockArcField(Player player, string removingComponent)
        {
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            
            // Check current state
            bool hasThunderCore = HasThunderCore(player);
            // Both flags start from the current state, which still includes the card about to be
            // removed.
            bool hasPlanet = HasPlanet(player);
            
            // If we're removing a component, calculate what the state will be AFTER removal
            // We check the number of stacks and if this is the last stack
            if (removingComponent == "ThunderCore")
            {
                // A count of 0 also takes this branch. If the component check found Thunder Core
                // but no counted card exists, it is still treated as gone after removal.
                int thunderCoreCount = CardCheck.AmountFromAllowedMods(player, "Thunder Core");
                // After removal, hasThunderCore will be false only if this is the last stack
                // If count > 1, there will still be at least one Thunder Core card
                // If count == 1, this is the last stack, so hasThunderCore will be false after removal
                if (thunderCoreCount <= 1)
                    hasThunderCore = false; // Last stack will be removed
            }
            
            // The two checks are independent string matches. Any other removingComponent value
            // leaves both flags as found, so the lock depends only on the current state.
            if (removingComponent == "Planet")
            {
                int gravityCount = CardCheck.AmountFromAllowedMods(player, "Planet");
                // After removal, hasPlanet will be false only if this is the last stack
                // If count > 1, there will still be at least one Planet card
                // If count == 1, this is the last stack, so hasPlanet will be false after removal
                if (gravityCount <= 1)
                    hasPlanet = false; // Last stack will be removed
            }

            // Lock Arc if either condition is missing after the operation completes
            if (!hasThunderCore || !hasPlanet)
            {
                // The Contains guard keeps the category in the list at most once, so a single
                // Remove in CheckUnlockArcField fully unlocks it again.
                if (!blacklist.Contains(DalbeVel.ArcFieldCategory))
                {
                    blacklist.Add(DalbeVel.ArcFieldCategory);
                }
            }
        }
    }
}
