/*
 * Defines Speed Demon as a stat-only card: movement ×1.4 and health ×0.75, with empty add and
 * remove hooks. Its stat lines show those values as "+40%" and "-25%".
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class SpeedDemonCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A multiplier of 1.4 is shown as "+40%" move speed.
            statModifiers.movementSpeed = 1.4f;
            // A multiplier of 0.75 is shown as "-25%" health, listed as a negative stat.
            statModifiers.health = 0.75f;
        }

        /// <summary>
        /// Empty, because the stat values in SetupCard are the whole effect.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Speed Demon";
        /// <summary>
        /// Null, so the card shows no description text, only the two stat lines.
        /// </summary>
        protected override string GetDescription() => null;
        protected override GameObject GetCardArt() => Assets.SpeedDemonArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Move Speed", amount = "+40%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Health", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "DRON";
    }
}
