/*
 * Defines a common card whose whole effect is three gun values set in SetupCard: projectile speed
 * 1.5, damage 1.25 and attack speed 1.25. OnAddCard and OnRemoveCard are empty, so the card keeps
 * no per-player state. GetStats is separate display text, and its strings are not computed from
 * the SetupCard numbers.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class TakeAimCard : CustomCard
    {
        /// <summary>
        /// These assignments are the card's only gameplay effect. Any change here needs a matching
        /// change to the amount strings in GetStats.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            gun.projectileSpeed = 1.5f;
            gun.damage = 1.25f;
            gun.attackSpeed = 1.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "Take Aim";
        protected override string GetDescription() => "Slow down and make every shot count.";
        protected override GameObject GetCardArt() => Assets.TakeAimArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            // This is display only: each entry's positive flag decides how its line is shown, and
            // the amounts are fixed strings.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Bullet Speed", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Attack Speed", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "IS";
    }
}
