/*
 * Defines the Ricochet Power card. On setup it sets the bounce damage multiplier and the bounce
 * count. When the card is added, it registers the gun with ScreenEdgeBounceHelper and scales the
 * two speed fields. Removing the card unregisters the gun from that helper.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Extensions;
using CardThemeLib;
using DalbeVel.Effects;
using HarmonyLib;

namespace DalbeVel.Cards
{
    public class RicochetPowerCard : CustomCard
    {
        /// <summary>
        /// SetupCard receives the card's own stat holders, while OnAddCard below edits the player's
        /// actual gun.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            gun.dmgMOnBounce = 1.4f;  // +40% damage per bounce
            gun.reflects = 2;          // +2 bounces
        }
        
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Registers this gun with the screen-edge bounce helper; OnRemoveCard undoes this
            // registration.
            ScreenEdgeBounceHelper.Add(gun);
            
            // +50% bullet speed
            gun.projectileSpeed *= 1.5f;  
            // Works alongside the line above: projectileSpeed grows by half while this field is
            // halved, so 10 becomes 15 and 1 becomes 0.5.
            gun.projectielSimulatonSpeed *= 0.5f;
        }
        
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ScreenEdgeBounceHelper.Remove(gun);
        }
        
        protected override string GetTitle() => "Ricochet Power";
        protected override string GetDescription() => "";
        protected override GameObject GetCardArt() => Assets.RicochetPowerArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        
        /// <summary>
        /// These stat lines are fixed display text, so changing the values above does not update
        /// them.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                // The fourth line is marked negative so it shows as a drawback on the card.
                positive = true,
                stat = "Damage per Bounce",
                amount = "+40%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Bounces",
                amount = "+2",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Bullet Speed",
                amount = "+50%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = false,
                stat = "Projectile Speed",
                amount = "-50%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        /// <summary>
        /// Shows the card with the red destructive theme and groups it under this mod's name.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
