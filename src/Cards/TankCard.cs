/*
 * Defines an uncommon defensive-themed card that sets three character stat modifiers in SetupCard:
 * health 2, size multiplier 1.3 and movement speed 0.75. OnAddCard and OnRemoveCard are empty, so
 * it keeps no per-player state, and it has no description text. The stat list is hand-written
 * display text that must be kept in step with those three numbers.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class TankCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only these three modifiers carry the card's effect. GetStats repeats them as
            // strings, so edit both together.
            statModifiers.health = 2f;
            statModifiers.sizeMultiplier = 1.3f;
            statModifiers.movementSpeed = 0.75f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Tank";
        protected override string GetDescription() => null;
        protected override GameObject GetCardArt() => Assets.TankArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            // Size is listed with positive false, so the size increase appears among the
            // drawbacks.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+100%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Size", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Move Speed", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "DRON";
    }
}
