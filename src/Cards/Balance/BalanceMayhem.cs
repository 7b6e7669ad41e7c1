/*
 * Balance card that makes bullets bounce more at the cost of some damage. SetupCard sets the
 * values, the framework applies them when the card is taken, and the add and remove hooks do
 * nothing.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BalanceMayhem : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Same shared Balance category as the other Balance cards.
            cardInfo.categories = new CardCategory[] { DalbeVel.BalanceCard };
            // Bounces are added: 3 more reflects on top of whatever the gun already has.
            gun.reflects = 3;
            // Damage is multiplied: 0.85 turns 40 into 34, the -15% line.
            gun.damage = 0.85f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Balance: Mayhem";
        }

        protected override string GetDescription()
        {
            return "Bullets bounce everywhere, a little weaker.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.BalanceMayhem_Art;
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
                    // Display text only; these amounts must be kept matching the values above by
                    // hand.
                    positive = true,
                    stat = "Bounces",
                    amount = "+3",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Damage",
                    amount = "-15%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
