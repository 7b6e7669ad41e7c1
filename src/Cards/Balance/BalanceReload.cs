/*
 * Balance card that shortens reloading in exchange for one round of magazine size. SetupCard sets
 * the values, which the framework applies when the card is taken, so the add and remove hooks stay
 * empty.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BalanceReload : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Same shared Balance category as the other Balance cards.
            cardInfo.categories = new CardCategory[] { DalbeVel.BalanceCard };
            // Reload time is multiplied: 0.7 turns a 2s reload into 1.4s, the -30% line.
            gun.reloadTime = 0.7f;
            // Ammo is added, so -1 takes one round away: a magazine of 3 becomes 2.
            gun.ammo = -1;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Balance: Reload";
        }

        protected override string GetDescription()
        {
            return "Reload faster with a lighter magazine.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.BalanceReload_Art;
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
                    // Display text only; keep it matching the values in SetupCard by hand.
                    positive = true,
                    stat = "Reload Time",
                    amount = "-30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Ammo",
                    amount = "-1",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
