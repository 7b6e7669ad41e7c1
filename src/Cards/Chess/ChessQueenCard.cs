/*
 * Rare stat card that combines the Pawn's and Knight's kinds of gains at a larger size: more
 * health, more damage, more movement speed and faster firing. Every effect is a multiplier set in
 * SetupCard, and the add and remove hooks are empty.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ChessQueenCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.3 takes a max health of 100, the Calibrate base, to 130.
            statModifiers.health = 1.3f;
            gun.damage = 1.3f;
            statModifiers.movementSpeed = 1.15f;
            // A factor below 1 is listed as a gain: 0.3, the Calibrate base, becomes 0.3 × 0.85 =
            // 0.255, shown as +15% Attack Speed.
            gun.attackSpeed = 0.85f;
        }

        /// <summary>
        /// No per-player work is needed, because SetupCard carries the effect.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle()
        {
            return "Chess: Queen";
        }

        protected override string GetDescription()
        {
            return "Moves any way she likes.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.CHESS_QUEEN_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            // Rare, above the Uncommon Bishop and Knight.
            return CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            // There are four display lines, one per multiplier. They are text only and must be
            // kept in step with SetupCard by hand.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "HP",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Movement Speed",
                    amount = "+15%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Attack Speed",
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
