/*
 * A stat-only card: every effect comes from the values set in SetupCard, which the card framework
 * applies to the holder when the card is taken, so the add and remove hooks are left empty. The
 * other overrides only supply the card's title, description, art, rarity, stat lines, theme color
 * and mod name.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ChessRookCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A health multiplier. 1.4 is the +40% HP stat line, so 100 health becomes 140.
            statModifiers.health = 1.4f;
            // A block cooldown multiplier. 0.85 turns a 4s cooldown into 3.4s, which is the -15%
            // stat line.
            block.cdMultiplier = 0.85f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Chess: Rook";
        }

        protected override string GetDescription()
        {
            return "A tower that holds the line.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.CHESS_ROOK_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            // These are display strings only. Nothing derives them from SetupCard, so a changed
            // multiplier must be matched here by hand.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "HP",
                    amount = "+40%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Block Cooldown",
                    amount = "-15%",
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
