/*
 * Defines a single-copy card that can't be reassigned and adds 0.25 s of reload time. It keeps a
 * SkadiOwnerEffect on the player through add and reassign, and removes that effect when the card
 * is removed. The card text is built from the public constants.
 */
using ModdingUtils.Extensions;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    internal class SkadiCard : CustomCard
    {
        public const float TriggerChance = 0.5f;
        public const float DebuffDuration = 2f;
        public const float SlowAmount = 0.5f;
        /// <summary>
        /// A 4/3 multiplier displays as −25% attack speed, since 1 − 1/(4/3) = 0.25.
        /// </summary>
        public const float AttackSpeedSlowMultiplier = 4f / 3f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // canBeReassigned is a ModdingUtils card extension, set false for this card.
            cardInfo.GetAdditionalData().canBeReassigned = false;
            // The added reload time is 0.25 seconds, which matches the "+0.25s" stat line.
            gun.reloadTimeAdd = 0.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A null player or a missing component leaves nothing to remove.
            SkadiOwnerEffect effect = player != null ? player.GetComponent<SkadiOwnerEffect>() : null;
            if (effect != null)
                Object.Destroy(effect);
        }

        private static void EnsureEffect(Player player)
        {
            if (player == null)
                return;
            // The check avoids adding a second component when both add and reassign run.
            if (player.GetComponent<SkadiOwnerEffect>() == null)
                player.gameObject.AddComponent<SkadiOwnerEffect>();
        }

        protected override string GetTitle() => "Skadi";
        protected override string GetDescription()
        {
            // With the current constants this reads "2s", "-50%" and "-25%". The 50% chance is
            // written as fixed text rather than taken from TriggerChance.
            return $"50% chance: {DebuffDuration:0.#}s frostbite, -{SlowAmount * 100f:0}% move speed, -{(1f - 1f / AttackSpeedSlowMultiplier) * 100f:0}% attack speed, health regeneration blocked.";
        }
        protected override GameObject GetCardArt() => Assets.SkadiArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = false,
                    stat = "Reload Time",
                    amount = "+0.25s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
        public override string GetModName() => "BELTAVIK";
    }
}
