/*
 * Supplies the shared behaviour for stackable Blood Pact buff cards. Setup marks each card as
 * multi-copy in the BloodPactSubCards category, applies the subclass's template stats and stores
 * its CardInfo. Adding a card calls the subclass's AddStack on the player's shared BloodPactMono,
 * and removing one calls RemoveStack. Subclasses provide text, art, stats and the two stack hooks.
 */
using ClassesManagerReborn.Util;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public abstract class BloodPactBuffCardBase : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.BloodPactSubCards };
            // Runs after the categories are set; the default ApplyBaseStats is empty, so a
            // subclass that does not override it changes none of these components.
            ApplyBaseStats(gun, statModifiers, block);
            // CanReassign defaults to true, and in that case the reassignment flag is left as it
            // is.
            if (!CanReassign) cardInfo.GetAdditionalData().canBeReassigned = false;
            // Called last, so the subclass's static card field is set only after the CardInfo is
            // fully configured.
            SetCardInfo(cardInfo);
        }

        protected virtual void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block)
        {
        }

        public override void Callback()
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Blood Pact";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            // GetOrAddComponent means the first Blood Pact card a player gains creates the
            // BloodPactMono that later cards share.
            AddStack(player.gameObject.GetOrAddComponent<BloodPactMono>());
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Removal never creates a BloodPactMono; when there is no player or no component,
            // nothing is decremented.
            var mono = player != null ? player.GetComponent<BloodPactMono>() : null;
            if (mono != null) RemoveStack(mono);
        }

        protected abstract void AddStack(BloodPactMono mono);
        protected abstract void RemoveStack(BloodPactMono mono);
        protected abstract string Title { get; }
        protected abstract string Description { get; }
        protected virtual GameObject CardArt => null;
        protected override string GetTitle() => Title;
        protected override string GetDescription() => Description;
        protected override GameObject GetCardArt() => CardArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => Stats;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";

        protected virtual bool CanReassign => true;

        protected abstract CardInfoStat[] Stats { get; }
        /// <summary>
        /// Builds a stat line marked positive with the amount text as written and simepleAmount
        /// left notAssigned; Negative below differs only in the positive flag.
        /// </summary>
        protected static CardInfoStat Positive(string stat, string amount) => new CardInfoStat { positive = true, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
        protected static CardInfoStat Negative(string stat, string amount) => new CardInfoStat { positive = false, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
        protected abstract void SetCardInfo(CardInfo cardInfo);
    }
}
