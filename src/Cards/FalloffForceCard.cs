/*
 * Defines a card that adds one projectile, widens spread and turns bullets orange. It also
 * attaches a projectile object carrying FalloffForceMono to the gun's spawn list. That object is
 * found by its name "A_FalloffForce", which lets adding skip duplicates and removing drop it.
 * SetupCard stores the card's CardInfo in a static field, and OnRemoveCard compares the player's
 * current cards against it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class FalloffForceCard : CustomCard
    {
        /// <summary>
        /// Shared by every instance. It is set in SetupCard and used to check whether the player
        /// still holds this card.
        /// </summary>
        public static CardInfo card = null;
        
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            card = cardInfo;
            // Set on the gun passed to SetupCard, unlike the changes in OnAddCard, which go to the
            // player's gun.
            gun.ammo = 5; // +5 патронов
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gun.numberOfProjectiles += 1;
            gun.spread += 0.05f;
            gun.projectileColor = new Color(1f, 0.5f, 0.1f, 1f); // Оранжевый цвет
            
            // Добавляем скрипт падения в пулю (только если его там еще нет)
            List<ObjectsToSpawn> updatedObjectsToSpawn = gun.objectsToSpawn.ToList();
            // Holding two copies leaves a single spawn entry, because the second add finds the
            // name already present.
            if (!updatedObjectsToSpawn.Any(o => o.AddToProjectile != null && o.AddToProjectile.name == "A_FalloffForce"))
            {
                updatedObjectsToSpawn.Add(new ObjectsToSpawn
                {
                    AddToProjectile = new GameObject("A_FalloffForce", typeof(FalloffForceMono))
                });
                // The array is replaced only when an entry was added.
                gun.objectsToSpawn = updatedObjectsToSpawn.ToArray();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Floors at 1 projectile and 0 spread, so removal never leaves the gun with no
            // projectiles or negative spread.
            gun.numberOfProjectiles = Mathf.Max(1, gun.numberOfProjectiles - 1);
            gun.spread = Mathf.Max(0f, gun.spread - 0.05f);
            
            // Убираем скрипт ТОЛЬКО если карта была удалена и на игроке больше нет этой карты
            bool cardStillEquipped = player?.data?.currentCards != null && 
                player.data.currentCards.Any(c => c == card);
            
            // Example: with two copies held, removing one still finds the card in currentCards, so
            // the shared entry stays. It is dropped only when no copy remains.
            if (!cardStillEquipped)
            {
                List<ObjectsToSpawn> updatedObjectsToSpawn = gun.objectsToSpawn.ToList();
                // RemoveAll matches by name, so every entry with this name is dropped.
                updatedObjectsToSpawn.RemoveAll(o => o.AddToProjectile != null && o.AddToProjectile.name == "A_FalloffForce");
                gun.objectsToSpawn = updatedObjectsToSpawn.ToArray();
            }
        }

        protected override string GetTitle() => "Falloff Force";
        protected override string GetDescription() => "Bullets slow down as they fall.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon; // Необычная
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override GameObject GetCardArt() => Assets.FalloffForceArt;
        public override string GetModName() => "BELTAVIK";
        /// <summary>
        /// These entries only describe the card on screen. They mirror the values set in SetupCard
        /// and OnAddCard.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bullets",
                    amount = "+1",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Ammo",
                    amount = "+5",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Bullet Spread",
                    amount = "+0.05",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
    }
}
