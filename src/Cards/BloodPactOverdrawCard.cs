/*
 * Single-copy Blood Pact sub-card that sets HasOverdraw on the player's BloodPactMono when added
 * or reassigned and clears it when removed. It is marked as not reassignable and belongs only to
 * the BloodPactSubCards category. The flag shares BloodPactMono with the base Blood Pact card,
 * whose removal destroys the component and the flag with it.
 */
using UnityEngine;
using ModdingUtils;
using DalbeVel.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class BPOverdrawCard : CustomCard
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
            // GetOrAdd creates BloodPactMono if it is missing, so the flag can be set even when
            // the base card's component is absent.
            var mono = player != null ? player.gameObject.GetOrAddComponent<BloodPactMono>() : null;
            if (mono != null) mono.HasOverdraw = true;
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var mono = player != null ? player.gameObject.GetOrAddComponent<BloodPactMono>() : null;
            // Mirrors OnAddCard, so a reassignment still leaves the flag set.
            if (mono != null) mono.HasOverdraw = true;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var mono = player != null ? player.GetComponent<BloodPactMono>() : null;
            // Uses GetComponent, so removal never creates a component; it only clears the flag.
            if (mono != null) mono.HasOverdraw = false;
        }

        protected override string GetTitle() => "Blood Pact: Overdraw";
        protected override string GetDescription() => "Survive lethal at 1 HP. Hit any enemy in 5s or die.";
        protected override GameObject GetCardArt() => Assets.BPOverdrawArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            // The 10 s cooldown row and the 5 s window in the description are display text;
            // neither value is set in this class.
            return new CardInfoStat[]
            {
                new CardInfoStat {
                    positive = false,
                    stat = "Ability Cooldown",
                    amount = "10s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                 },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
