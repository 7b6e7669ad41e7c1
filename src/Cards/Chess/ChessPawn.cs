/*
 * Common stat card that adds 10% health and 10% damage through multipliers set in SetupCard. It
 * has no per-player hooks.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ChessPawn : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Health multiplier: a max health of 100, the Calibrate base, becomes 110.
            statModifiers.health = 1.1f;
            // This is the same 1.1 damage factor as the Bishop, without the bounces.
            gun.damage = 1.1f;
        }

        /// <summary>
        /// There is nothing to do per player, since SetupCard carries the effect.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Chess: Pawn";
        }

        protected override string GetDescription()
        {
            return "A small step forward.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.CHESS_PAWN_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            // Common, the lowest rarity among the chess cards.
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // The shown amounts are fixed strings, so change them together with the multipliers in
            // SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "HP",
                    amount = "+10%",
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
