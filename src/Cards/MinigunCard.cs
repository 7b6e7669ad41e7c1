/*
 * Defines a rare card that trades damage for fire rate. SetupCard writes every gun change once
 * onto the card's own stat holders. The player add and remove hooks are empty, so nothing runs for
 * a particular player when the card is taken or dropped. GetStats only describes those changes for
 * display, so it has to be edited by hand whenever SetupCard changes.
 */
using HarmonyLib;
using DalbeVel.MonoBehaviours;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class MinigunCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Ammo and reload time are flat additions, +20 rounds and +4 seconds, matching the
            // first and last stat lines.
            gun.ammo = 20;
            gun.reloadTimeAdd = 4f;
            
            // The stat list reads these as factors of the current stat: damage 0.15 is shown as
            // -85%, attack speed 0.1 as +900% (1/0.1 = 10 times the rate), and projectile speed 2
            // as +100%.
            gun.damage = .150f;
            gun.attackSpeed = 0.1f;
            // A gravity factor of zero is what the list shows as "Zero" bullet gravity.
            gun.gravity = 0;
            gun.projectileSpeed = 2;
            // Spread is added to rather than set, giving the listed +0.05.
            gun.spread += .05f;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        { 
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }
        protected override string GetTitle()
        {
            return "Minigun";
        }
        protected override string GetDescription()
        {
            // No description text is supplied, so the card is explained only by its stat lines.
            return null;
        }
        protected override GameObject GetCardArt()
        {
            return Assets.MinigunArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardInfoStat[] GetStats()
        {
            // Display only: nothing links these entries to SetupCard, so each amount must be kept
            // in step by hand.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Ammo",
                    amount = "+20",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Attack Speed",
                    amount = "+900%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Bullet Gravity",
                    amount = "Zero",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Bullet Speed",
                    amount = "+100%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Bullet Spread",
                    amount = "+0.05",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Damage",
                    amount = "-85%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Reload Time",
                    amount = "+4s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        
        public override string GetModName()
        {
            return "DRON";
        }
    }
}
