/*
 * Stackable Blood Pact sub-card with no add or remove behaviour of its own. It is placed only in
 * the BloodPactSubCards category and tagged with the "Blood Pact" class name. Its effect, if any,
 * depends on other code reading how many copies a player holds.
 */
using UnityEngine;
using ModdingUtils;
using DalbeVel.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class BPChainCard : CustomCard
    {
        internal static CardInfo card = null;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Replaces the categories array outright, so BloodPactSubCards is this card's only
            // category.
            cardInfo.categories = new CardCategory[] { DalbeVel.BloodPactSubCards };
            card = cardInfo;
        }
        public override void Callback()
        {
            // Tags the card with the "Blood Pact" class name.
            this.gameObject.GetOrAddComponent<ClassNameMono>().className = "Blood Pact";
        }

        /// <summary>
        /// Empty handlers: holding the card changes no stats or components here.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Blood Pact: Chain";
        protected override string GetDescription() => "When target dies, mark a new one.";
        protected override GameObject GetCardArt() => Assets.BPChainArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Target Chain", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
