/*
 * A stat-only card: SetupCard sets four multipliers that the framework applies to the holder, and
 * the add and remove hooks do nothing. The stat lines restate those multipliers as percentages,
 * with the size gain shown as a drawback.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class GymBossCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Multipliers: 1.5 health is +50% (100 becomes 150), 1.25 damage is +25%, 1.15 size is
            // +15% and 0.9 movement speed is -10%.
            statModifiers.health = 1.5f;
            gun.damage = 1.25f;
            statModifiers.sizeMultiplier = 1.15f;
            statModifiers.movementSpeed = 0.9f;
        }

        /// <summary>
        /// Nothing needs adding or undoing here beyond the stat multipliers.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Gym Boss";
        protected override string GetDescription() => "Never skipped leg day.";
        protected override GameObject GetCardArt() => Assets.GymBossArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            // Keep these strings in step with SetupCard. The positive flag marks size and speed as
            // drawbacks.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Size", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Move Speed", amount = "-10%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "IS";
    }
}
