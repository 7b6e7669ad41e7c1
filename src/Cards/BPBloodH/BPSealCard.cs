/*
 * Defines the Blood Pact Seal card, a single-copy card in the BloodPactSubCards category that
 * cannot be reassigned. Gaining or reassigning it sets HasSeal to true on the player's BPSealMono
 * and creates that component if it is absent. Removing the card clears the flag without adding the
 * component. The card keeps a single flag instead of the stack count used by the buff cards.
 */
using ClassesManagerReborn.Util;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPSealCard : CustomCard
    {
        internal static CardInfo card;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Reassignment is turned off through the ModdingUtils additional data, and the
            // categories array is replaced rather than appended to.
            cardInfo.GetAdditionalData().canBeReassigned = false;
            cardInfo.allowMultiple = false;
            cardInfo.categories = new CardCategory[] { DalbeVel.BloodPactSubCards };
            card = cardInfo;
        }

        public override void Callback()
        {
            // Tags the card's GameObject with the Blood Pact class name that ClassesManagerReborn
            // reads.
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Blood Pact";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // GetOrAddComponent makes the first copy create the BPSealMono; a null player is
            // ignored.
            if (player != null) player.gameObject.GetOrAddComponent<BPSealMono>().HasSeal = true;
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player != null) player.gameObject.GetOrAddComponent<BPSealMono>().HasSeal = true;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            // Uses GetComponent rather than GetOrAddComponent, so removal never creates a
            // component only to clear it.
            var mono = player.GetComponent<BPSealMono>();
            if (mono != null) mono.HasSeal = false;
        }

        protected override string GetTitle() => "Blood Pact: Seal";
        protected override string GetDescription() => "50% on hit: seal target's block for 2s.";
        protected override GameObject GetCardArt() => Assets.BPSealArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
