/*
 * Card that, when added, copies the screen-edge bounce spawn entry from another card's gun into
 * the player's gun. It then either grants five bounces or converts the existing bounces into
 * multiplicative stat boosts. The spawn entry is found in CardManager's private card lists through
 * reflection and appended to gun.objectsToSpawn. The gun's reflects value then chooses one of
 * three branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HarmonyLib;
using UnboundLib.Cards;
using UnboundLib;
using UnboundLib.Utils;
using System.Collections.ObjectModel;
using System.Reflection;
using DalbeVel.Cards;
using Photon.Pun;
using Sonigon;
using DalbeVel.Extensions;
using ModdingUtils.Extensions;




namespace DalbeVel.Cards
{
    class BounceConverter : CustomCard
    {
        /// <summary>
        /// Bonus fraction per bounce; with 4 bounces the factor is 1 + 0.1 × 4 = 1.4.
        /// </summary>
        private float buff_value = 0.1f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

         // Reads CardManager's non-public static card lists by reflection, so both active and
         // inactive cards are searched.
         var activeCards = typeof(CardManager).GetField("activeCards", BindingFlags.Static | BindingFlags.NonPublic)
              .GetValue(null) as ObservableCollection<CardInfo>;
         var inactiveCards = (List<CardInfo>)typeof(CardManager).GetField("inactiveCards", BindingFlags.Static | BindingFlags.NonPublic)
           .GetValue(null);
         // Takes the first card whose GameObject is named TargetBounce, then the first of its
         // gun's spawn entries whose projectile carries a ScreenEdgeBounce. Each [0] throws
         // ArgumentOutOfRangeException if nothing matches.
         ObjectsToSpawn objectToSpawn = new List<ObjectsToSpawn>(activeCards.ToList().Concat(inactiveCards).ToList().Where(card => card.gameObject.name == "TargetBounce").ToList()[0].GetComponent<Gun>().objectsToSpawn).Where(
                 objectToSpawn => objectToSpawn.AddToProjectile.GetComponent<ScreenEdgeBounce>() != null).ToList()[0];

            // objectsToSpawn is an array, so it is copied into a list, extended and written back.
            List<ObjectsToSpawn> list = gun.objectsToSpawn.ToList<ObjectsToSpawn>();
            list.Add(objectToSpawn);
            gun.objectsToSpawn = list.ToArray();

            Debug.Log(string.Format("reflects before: {0}. DMG: {1}, HP: {2}, BS: {3}", gun.reflects, gun.damage, characterStats.health, gun.projectileSpeed));

            // Zero or negative bounces take this branch and gain five.
            if (gun.reflects < 1)
            {
                gun.reflects += 5;
                Debug.Log(string.Format("reflects after 1: {0}. DMG: {1}, HP: {2}, BS: {3}", gun.reflects, gun.damage, characterStats.health, gun.projectileSpeed));
            }
            else if (gun.reflects > 0 && gun.reflects < 11)
            {
                // The same factor is applied to current and max health, so the health ratio is
                // kept. With 3 bounces, health, damage and bullet speed are each multiplied by 1.3
                // before bounces are cleared.
                data.maxHealth *= 1 + (buff_value * gun.reflects);
                data.health *= 1 + (buff_value * gun.reflects);
                gun.damage *= 1 + (buff_value * gun.reflects);
                gun.projectileSpeed *= 1 + (buff_value * gun.reflects);
                gun.reflects = 0;
                Debug.Log(string.Format("reflects after 2: {0}. DMG: {1}, HP: {2}, BS: {3}", gun.reflects, gun.damage, characterStats.health, gun.projectileSpeed));
            }
            else
            {
                // Eleven or more bounces use a flat ×2, the same factor the previous branch
                // reaches at 10 bounces (1 + 0.1 × 10).
                data.maxHealth *= 2;
                data.health *= 2;
                gun.damage *= 2;
                gun.projectileSpeed *= 2;
                gun.reflects = 0;
                Debug.Log(string.Format("reflects after 3: {0}. DMG: {1}, HP: {2}, BS: {3}", gun.reflects, gun.damage, characterStats.health, gun.projectileSpeed));
            }
        }
      
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
             
        }
        protected override string GetTitle()
        {
            return "Bounce Converter";
        }
        protected override string GetDescription()
        {
            return "If you have no bounces, +5 <b><color=#1a9e27>bounces</b></color>. Otherwise, sets bounces to zero and gives +10% to <b><color=#1a9e27>DMG</b></color>, <b><color=#1a9e27>HP</b></color> and <b><color=#1a9e27>Bullet Speed</b></color> for each bounce (max bonus at 10 bounces).";
        }
        protected override UnityEngine.GameObject GetCardArt()
        {
            return Assets.BounceConverter_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return null;
        }
       
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
        
        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
