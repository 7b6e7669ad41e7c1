/*
 * Stat card that grants one extra jump and 15% more movement speed. Both are set entirely in
 * SetupCard, and the add and remove hooks are empty.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ChessKnightCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // numberOfJumps adds to the jump count, so one jump becomes two.
            statModifiers.numberOfJumps = 1;
            // Movement speed is a multiplier: a base of 1, as the Calibrate cards use, becomes
            // 1.15.
            statModifiers.movementSpeed = 1.15f;
        }

        /// <summary>
        /// This is empty because the SetupCard values carry the whole effect.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Chess: Knight";
        }

        protected override string GetDescription()
        {
            return "Jump over the others.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.CHESS_KNIGHT_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            // Uncommon, like the Bishop. The Pawn is Common and the Queen is Rare.
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            // This display text is written by hand, so the +1 and +15% must match SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Jumps",
                    amount = "+1",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Movement Speed",
                    amount = "+15%",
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
