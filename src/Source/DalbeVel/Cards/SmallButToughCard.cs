/*
 * Defines an Uncommon, ColdBlue card that raises health and shrinks the player. SetupCard sets the
 * health modifier to 1.35, and OnAddCard multiplies the player's size multiplier by 0.65 each time
 * a copy is added. GetStats supplies the matching display text.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class SmallButToughCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.35 matches the +35% shown in GetStats.
            statModifiers.health = 1.35f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Multiplies rather than sets, so copies compound: two give 0.65 × 0.65 = 0.4225.
            // SkadiRegenBlockVisual reads this multiplier when sizing its icon.
            characterStats.sizeMultiplier *= 0.65f;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        protected override string GetTitle()
        {
            return "Small But Tough";
        }

        protected override string GetDescription()
        {
            // No description text is supplied.
            return null;
        }

        protected override GameObject GetCardArt()
        {
            return Assets.SmallButToughArt;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        /// <summary>
        /// Display-only lines; the actual changes come from SetupCard and OnAddCard.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    // Both entries are flagged positive, including the size reduction.
                    positive = true,
                    stat = "Health",
                    amount = "+35%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned,
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Size",
                    amount = "-35%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned,
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }

        public override string GetModName()
        {
            return "DRON";
        }
    }
}
