/*
 * Single-copy Blood Pact sub-card that sets HasExecute on the player's BPExecuteMono when added or
 * reassigned and clears it when removed. It is marked as not reassignable and belongs only to the
 * BloodPactSubCards category. The flag lives on its own component rather than on BloodPactMono, so
 * removing the base Blood Pact card leaves it untouched.
 */
using UnityEngine;
using ModdingUtils;
using DalbeVel.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class BPExecuteCard : CustomCard
    {
        internal static CardInfo card = null;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Marks the card as not reassignable in ModdingUtils' additional card data.
            ModdingUtils.Extensions.CardInfoExtension.GetAdditionalData(cardInfo).canBeReassigned = false;
            cardInfo.allowMultiple = false;
            cardInfo.categories = new CardCategory[] { DalbeVel.BloodPactSubCards };
            card = cardInfo;
        }
        public override void Callback()
        {
            this.gameObject.GetOrAddComponent<ClassNameMono>().className = "Blood Pact";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            // GetOrAdd creates the component on first pick; later adds only set the flag again.
            player.gameObject.GetOrAddComponent<BPExecuteMono>().HasExecute = true;
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            // Same effect as OnAddCard, so a reassignment that still happens leaves the flag set.
            player.gameObject.GetOrAddComponent<BPExecuteMono>().HasExecute = true;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            var mono = player.GetComponent<BPExecuteMono>();
            // Clears the flag but keeps the component, so a later add reuses it.
            if (mono != null) mono.HasExecute = false;
        }

        protected override string GetTitle() => "Blood Pact: Execute";
        protected override string GetDescription() => "Kill target yourself to fully heal and reload.";
        protected override GameObject GetCardArt() => Assets.BPExecuteArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        /// <summary>
        /// Empty stats array, so the card shows only its description.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
