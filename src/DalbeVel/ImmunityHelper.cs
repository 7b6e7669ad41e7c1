using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ModdingUtils.Extensions;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;

namespace DalbeVel
{
    /// <summary>
    /// Helper class for Immunity Master unlock condition:
    /// Unlocks when player has at least 2 immunity cards (from allowed mods)
    /// </summary>
    public static class ImmunityHelper
    {
        // Lazy initialization of immunity category
        private static CardCategory _immunityCategory;
        /// <summary>
        /// The category is fetched on first use rather than in a static initializer.
        /// CustomCardCategories.instance only has to exist by the first count.
        /// </summary>
        private static CardCategory ImmunityCategory
        {
            get
            {
                if (_immunityCategory == null)
                {
                    _immunityCategory = CustomCardCategories.instance.CardCategory("ImmunityCards");
                }
                return _immunityCategory;
            }
        }
        
        /// <summary>
        /// Count how many immunity cards the player has
        /// </summary>
        public static int CountImmunityCards(Player player)
        {
            // A missing player, data or card list counts as zero immunity cards.
            if (player == null || player.data == null || player.data.currentCards == null) return 0;
            
            int count = 0;
            foreach (var card in player.data.currentCards)
            {
                if (card == null || card.categories == null) continue;
                // A card counts only if it is both in the ImmunityCards category and from an
                // allowed mod.
                if (card.categories.Contains(ImmunityCategory) && CardCheck.IsFromAllowedMod(card))
                {
                    count++;
                }
            }
            
            return count;
        }

        /// <summary>
        /// Check unlock condition for Immunity Master: has at least 2 immunity cards (including the one being selected)
        /// </summary>
        public static void CheckUnlockImmunityMaster(Player player)
        {
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            // Count cards after the new card is added (count + 1, since card isn't added yet)
            int immunityCount = CountImmunityCards(player) + 1;

            // The +1 stands for the card being picked. For example, a player already holding one
            // immunity card reaches 2 and unlocks.
            if (immunityCount >= 2)
            {
                // Player will have at least 2 immunity cards, remove category from blacklist (unlock the option)
                if (blacklist.Contains(DalbeVel.ImmunityMasterCategory))
                {
                    blacklist.Remove(DalbeVel.ImmunityMasterCategory);
                }
            }
        }
        
        /// <summary>
        /// Check and lock Immunity Master if player loses immunity cards
        /// This is called when trying to select Immunity Master or when removing an immunity card
        /// </summary>
        public static void CheckLockImmunityMaster(Player player)
        {
            if (player == null) return;

            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            // Count cards after a card is removed (count - 1)
            int immunityCount = CountImmunityCards(player) - 1;

            // The -1 stands for the card being removed. For example, holding 2 gives 1 and locks,
            // while holding 3 gives 2 and stays unlocked. Holding 0 gives -1, which also locks.
            if (immunityCount < 2)
            {
                // Player will have less than 2 immunity cards, ensure option is blocked
                if (!blacklist.Contains(DalbeVel.ImmunityMasterCategory))
                {
                    blacklist.Add(DalbeVel.ImmunityMasterCategory);
                }
            }
        }
    }
}
