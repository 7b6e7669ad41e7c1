/*
 * Defines Step Back as a stat-only card. It sets a shorter block cooldown, faster movement and
 * lower damage in SetupCard, and its add and remove hooks do nothing. The stat lines restate those
 * values: 0.75 is "-25%" block cooldown, 1.2 is "+20%" move speed, and 0.85 is "-15%" damage.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class StepBackCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A lower cooldown multiplier means blocks come back sooner, so 0.75 is listed as a
            // positive stat.
            block.cdMultiplier = 0.75f;
            statModifiers.movementSpeed = 1.2f;
            // The one negative: damage is multiplied by 0.85.
            gun.damage = 0.85f;
        }

        /// <summary>
        /// Empty, because the SetupCard values are the whole effect.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Step Back";
        protected override string GetDescription() => "Give ground, block sooner, strike softer.";
        protected override GameObject GetCardArt() => Assets.StepBackArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Block Cooldown", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Move Speed", amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "IS";
    }
}
