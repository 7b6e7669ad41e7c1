/*
 * A stat-only card: SetupCard adds one jump and multiplies jump height, and the add and remove
 * hooks are empty.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class JumperCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // This is an added count, not a multiplier: +1 jump, so for example 1 jump becomes 2.
            statModifiers.numberOfJumps = 1;
            // A jump multiplier. 1.3 is the +30% jump height stat line.
            statModifiers.jump = 1.3f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Jumper";
        /// <summary>
        /// No description text is given; the stat lines carry the card's details.
        /// </summary>
        protected override string GetDescription() => null;
        protected override GameObject GetCardArt() => Assets.JumperArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Jumps", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Jump Height", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "DRON";
    }
}
