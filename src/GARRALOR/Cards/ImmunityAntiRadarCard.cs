/*
 * Defines a non-repeatable immunity card and a per-player lookup of whether the player holds it.
 * Adding the card sets the player's cache entry to true, and removing it deletes the entry. Both
 * paths then ask ImmunityHelper to re-check the master unlock. HasImmunity answers from the cache
 * first. On a miss, it scans the player's current cards by title and stores the answer, so a false
 * result also sticks until ClearCache or the next add.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ImmunityAntiRadarCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Looks up the shared ImmunityCards category by name, so this card is grouped with the
            // other immunity cards.
            var immunityCategory = CardChoiceSpawnUniqueCardPatch.CustomCategories.CustomCardCategories.instance.CardCategory("ImmunityCards");
            cardInfo.categories = new CardCategory[] { immunityCategory };
            cardInfo.allowMultiple = false;
        }

        /// <summary>
        /// Keyed by playerID. Entries are static and persist until removed on card loss or cleared
        /// through ClearCache.
        /// </summary>
        private static readonly Dictionary<int, bool> _immunityCache = new Dictionary<int, bool>();

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            _immunityCache[player.playerID] = true;
            ImmunityHelper.CheckUnlockImmunityMaster(player);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            _immunityCache.Remove(player.playerID);
            ImmunityHelper.CheckLockImmunityMaster(player);
        }
        protected override string GetTitle() => "Immunity: Anti Radar";
        protected override string GetDescription() => "Ignored by homing and tracking.</i>\n<color=green>Auto-Targeting Immunity</color>";
        protected override UnityEngine.GameObject GetCardArt() => Assets.AntiRadar_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "DRON";

        public static bool HasImmunity(Player player)
        {
            if (player == null) return false;

            // Returns a cached false as well as a cached true, without rescanning.
            if (_immunityCache.TryGetValue(player.playerID, out var cached))
                return cached;

            if (player.data?.currentCards == null) return false;

            bool has = player.data.currentCards.Any(c =>
                c != null && c.cardName == "Immunity: Anti Radar"
            );

            _immunityCache[player.playerID] = has;
            return has;
        }

        public static void ClearCache() => _immunityCache.Clear();
    }
}
