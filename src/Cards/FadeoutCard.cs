/*
 * Builds a single-copy card that raises damage through its template and, on pick, speeds
 * projectiles up by 75% and appends a spawn entry to the gun, so fired projectiles get a
 * FadeoutBulletModifier. One shared GameObject carrying that component is created lazily on the
 * first pick and reused for every later pick by any player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnboundLib.Cards;
using UnboundLib;
using UnboundLib.GameModes;
using DalbeVel.Effects;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class FadeoutCard : CustomCard
    {
        /// <summary>
        /// Shared by all instances and players; stays null until the first OnAddCard.
        /// </summary>
        public static UnityEngine.GameObject objectToSpawn;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy is allowed per player.
            cardInfo.allowMultiple = false;
            // Damage multiplier of 1.15; 100 damage becomes 115.
            gun.damage = 1.15f;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Applied directly to the player's gun: a speed of 1.0 becomes 1.75.
            gun.projectileSpeed *= 1.75f;
			if (objectToSpawn == null)
			{
				// Created once, with the modifier component attached, as the template added to
				// projectiles.
				objectToSpawn = new GameObject("FadeoutBulletModifier", typeof(FadeoutBulletModifier));
				// Kept across scene loads, so the static reference stays valid after a scene
				// change.
				UnityEngine.Object.DontDestroyOnLoad(objectToSpawn);
			}
			// Arrays have a fixed length, so the entries are copied to a list, the new one is
			// appended last, and the list is converted back.
			List<ObjectsToSpawn> list = gun.objectsToSpawn.ToList();
			list.Add(new ObjectsToSpawn
			{
				AddToProjectile = objectToSpawn
			});
			gun.objectsToSpawn = list.ToArray();
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }
        protected override string GetTitle()
        {
            return "Fadeout";
        }
        protected override string GetDescription()
        {
            return "Shots have a 50% chance to blind enemies for 3s.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.Fadeout_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+15%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bullet Speed",
                    amount = "+75%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
