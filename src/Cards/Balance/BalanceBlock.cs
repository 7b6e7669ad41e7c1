/*
 * Balance card that trades some damage for faster blocking. SetupCard sets the values the card
 * carries, and the framework applies them when a player takes the card, so the add and remove
 * hooks stay empty. The stat lines shown on the card are written by hand and must be kept in step
 * with those values.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BalanceBlock : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Puts the card in the shared Balance category, which each of the six Balance cards
            // sets in the same way.
            cardInfo.categories = new CardCategory[] { DalbeVel.BalanceCard };
            // Block cooldown is multiplied: 0.75 turns a 4s cooldown into 3s, the -25% shown
            // below.
            block.cdMultiplier = 0.75f;
            // Damage is multiplied too: 0.9 turns 50 damage into 45, the -10% line.
            gun.damage = 0.9f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Balance: Block";
        }

        protected override string GetDescription()
        {
            return "Block more often, hit a little softer.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.BalanceBlock_Art;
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
                    // positive marks the line as a gain or a loss; the amounts here are plain text
                    // and are not read from the values above.
                    positive = true,
                    stat = "Block Cooldown",
                    amount = "-25%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Damage",
                    amount = "-10%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }

        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
