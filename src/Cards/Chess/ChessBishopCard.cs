/*
 * Stat card that adds two bullet bounces and a tenth more damage, all through values set in
 * SetupCard. Its add and remove hooks are empty.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ChessBishopCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // reflects adds to the bounce count, so a gun with 0 bounces ends up with 2.
            gun.reflects = 2;
            // Damage is a multiplier rather than a flat add: a damage factor of 1.0 becomes 1.1,
            // which the stat list shows as +10%.
            gun.damage = 1.1f;
        }

        /// <summary>
        /// No per-player work is needed, since the effect lives entirely in the SetupCard values.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Chess: Bishop";
        }

        protected override string GetDescription()
        {
            return "Strike along the diagonals.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.CHESS_BISHOP_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            // This display text is written by hand, so keep the +2 and +10% in step with the
            // values in SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Bounces",
                    amount = "+2",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+10%",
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
