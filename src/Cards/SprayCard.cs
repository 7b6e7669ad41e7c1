/*
 * Defines Spray as a stat-only card: more projectiles per shot, wider spread and lower damage, all
 * set in SetupCard. Its add and remove hooks are empty, and the stat lines restate those values
 * for display.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class SprayCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Set to 2, which the card shows as "+2" bullets.
            gun.numberOfProjectiles = 2;
            // 0.2 is shown unchanged as "+0.2" spread, marked as a negative stat.
            gun.spread = 0.2f;
            // A multiplier of 0.6 is shown as "-40%" damage.
            gun.damage = 0.6f;
        }

        /// <summary>
        /// Empty, because the stat values set in SetupCard carry the card's whole effect.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Spray";
        protected override string GetDescription() => null;
        protected override GameObject GetCardArt() => Assets.SprayArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Bullets", amount = "+2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Bullet Spread", amount = "+0.2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage", amount = "-40%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "DRON";
    }
}
