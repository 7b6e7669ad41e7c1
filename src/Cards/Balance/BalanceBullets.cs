/*
 * Balance card that adds one bullet and a little spread while lowering the damage of each bullet.
 * Its values are set once in SetupCard and applied by the framework when the card is taken, so
 * nothing is done on add or remove.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BalanceBullets : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Same shared Balance category as the other Balance cards.
            cardInfo.categories = new CardCategory[] { DalbeVel.BalanceCard };
            // Projectile count is added, not multiplied: 1 turns a single shot into two bullets.
            gun.numberOfProjectiles = 1;
            // Spread is added as well, matching the +0.05 line.
            gun.spread = 0.05f;
            // Damage is multiplied per bullet: a 40-damage shot becomes two 30-damage bullets, 60
            // in all if both hit.
            gun.damage = 0.75f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Balance: Bullets";
        }

        protected override string GetDescription()
        {
            return "More bullets, less damage in each.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.BalanceBullets_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    // Display text only; these lines must be changed by hand whenever the values
                    // in SetupCard change.
                    positive = true,
                    stat = "Bullets",
                    amount = "+1",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Bullet Spread",
                    amount = "+0.05",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Damage",
                    amount = "-25%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
