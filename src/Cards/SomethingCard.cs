/*
 * Defines the Something card as a plain bundle of stat changes set in SetupCard, with no runtime
 * component. GetEnabled returns false, so the card is registered but disabled. The stat lines
 * mirror the values set: health 1.5 is "+50%", movement 1.15 is "+15%", damage 1.25 is "+25%", and
 * block cooldown 0.85 is "-15%".
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class SomethingCard : CustomCard
    {
        /// <summary>
        /// Public constant, so other code can refer to the card by this title; GetTitle returns it
        /// too.
        /// </summary>
        public const string CardName = "Something";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A multiplier of 1.5 is shown as "+50%" health.
            statModifiers.health = 1.5f;
            statModifiers.movementSpeed = 1.15f;
            // A flat value, shown as "+5" regen rather than as a percentage.
            statModifiers.regen = 5f;
            gun.damage = 1.25f;
            // One extra round, matching the "+1" ammo line.
            gun.ammo = 1;
            // Both 0.75 values: attack speed is shown as "+25%" and reload time as "-25%".
            gun.attackSpeed = 0.75f;
            gun.reloadTime = 0.75f;
            block.cdMultiplier = 0.85f;
        }

        /// <summary>
        /// Empty, because everything the card does comes from the values set in SetupCard.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        /// <summary>
        /// Disables the card, so it is built but switched off.
        /// </summary>
        public override bool GetEnabled() => false;

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "It was worth the wait.";
        protected override GameObject GetCardArt() => Assets.SomethingArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Regen", amount = "+5", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Move Speed", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Attack Speed", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Reload Time", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Block Cooldown", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string GetModName() => "IS";
    }
}
