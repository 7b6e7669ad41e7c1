/*
 * Balance card that raises movement speed and lowers max health. Both multipliers are set in
 * SetupCard and applied by the framework on pickup, so nothing happens on add or remove.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BalanceSpeed : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Same shared Balance category as the other Balance cards.
            cardInfo.categories = new CardCategory[] { DalbeVel.BalanceCard };
            // Movement speed is multiplied by 1.3, the +30% line.
            statModifiers.movementSpeed = 1.3f;
            // Max health is multiplied: 0.85 turns 100 HP into 85.
            statModifiers.health = 0.85f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Balance: Speed";
        }

        protected override string GetDescription()
        {
            return "Run faster, but a lighter body.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.BalanceSpeed_Art;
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
                    // Display text only; the percentages here must be kept in step with the
                    // multipliers above by hand.
                    positive = true,
                    stat = "Movement Speed",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "HP",
                    amount = "-15%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }

        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
