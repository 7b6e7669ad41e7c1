/*
 * Balance card that raises damage per shot and slows the rate of fire. SetupCard sets both
 * multipliers and the framework applies them on pickup, so the add and remove hooks are empty.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BalanceHitman : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Same shared Balance category as the other Balance cards.
            cardInfo.categories = new CardCategory[] { DalbeVel.BalanceCard };
            // Damage is multiplied: 1.4 turns 50 into 70, the +40% line.
            gun.damage = 1.4f;
            // attackSpeed scales the delay between shots, so a value above 1 means fewer shots: 1
            // / 1.25 = 0.8, which is why the card lists -20%.
            gun.attackSpeed = 1.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Balance: Hitman";
        }

        protected override string GetDescription()
        {
            return "Every shot counts, so take your time.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.BalanceHitman_Art;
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
                    // Display text only; keep these amounts in step with the multipliers above by
                    // hand.
                    positive = true,
                    stat = "Damage",
                    amount = "+40%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Attack Speed",
                    amount = "-20%",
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
