/*
 * Defines the All card, a disabled card that carries a large bundle of stat boosts and is reached
 * by name, since NothingTimerManager looks up a hidden card titled "All" when it converts Nothing
 * cards. Its stats are applied entirely through SetupCard, so the add and remove hooks are left
 * empty.
 */
using UnityEngine;
using UnboundLib.Cards;
using CardThemeLib;
using RarityLib.Utils;

namespace DalbeVel.Cards
{
    public class AllCard : CustomCard
    {
        /// <summary>
        /// CardName doubles as the title and must keep matching the "All" string
        /// NothingTimerManager passes to FindHiddenCard, or those conversions find no card and
        /// stop.
        /// </summary>
        public const string CardName = "All";
        
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Per the stat list, health 2 is shown as "+100%", movementSpeed 1.3 as "+30%", damage
            // 1.5 as "+50%" and cdMultiplier 0.7 as "-30%", while regen 10, ammo 3 and
            // additionalBlocks 1 are shown as flat additions.
            statModifiers.health = 2f;
            statModifiers.movementSpeed = 1.3f;
            statModifiers.regen = 10f;
            gun.damage = 1.5f;
            gun.ammo = 3;
            // Attack speed and reload time both use 0.5, which the stat list presents as "+50%"
            // attack speed and "-50%" reload time.
            gun.attackSpeed = 0.5f;
            gun.reloadTime = 0.5f;
            block.additionalBlocks = 1;
            block.cdMultiplier = 0.7f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        /// <summary>
        /// Returning false keeps the card out of the regular pick pool; NothingTimerManager's name
        /// lookup is one route by which a player gains it.
        /// </summary>
        public override bool GetEnabled() => false;

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "Worth It";
        protected override GameObject GetCardArt() => Assets.AllCardArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+100%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Regen", amount = "+10", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Move Speed", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Attack Speed", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Reload Time", amount = "-50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+3", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Additional Blocks", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Block Cooldown", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string GetModName() => "IS";
    }
}
