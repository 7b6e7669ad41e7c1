/*
 * Card that multiplies damage up and max health down, with both values set in SetupCard for the
 * framework to apply on pickup. Unlike the Balance cards, it sets no category and leaves
 * allowMultiple untouched.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class BerserkerCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            gun.damage = 1.5f; // +50%
            statModifiers.health = 0.7f; // -30%
        }

        /// <summary>
        /// Both hooks are empty because the whole stat change lives in the values set in SetupCard.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Berserker";
        protected override string GetDescription() => "Trade your health for raw damage.";
        protected override GameObject GetCardArt() => Assets.Berserker_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        /// <summary>
        /// Display text only: these lines must match the multipliers above by hand, 1.5 shown as
        /// +50% and 0.7 as -30%.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Damage", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "HP", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
