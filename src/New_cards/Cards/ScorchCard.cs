/*
 * Defines the Scorch card. Adding it gives the player a ScorchEffect component, one extra bounce
 * and screen-edge bouncing. It also attaches two components to the gun's projectiles:
 * ScorchHitEffect, which scatters fires where bullets land, and ScorchBulletVisual, which draws
 * flames around the bullet. Once a player has ScorchEffect, further adds change nothing. Removing
 * the card takes away one bounce, the screen-edge registration and the ScorchEffect component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Extensions;
using DalbeVel.Effects;
using CardThemeLib;
using HarmonyLib;

namespace DalbeVel.Cards
{
    public class ScorchCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // With allowMultiple set to false, the card is not offered again once it has been
            // taken.
            cardInfo.categories = new CardCategory[] { DalbeVel.ScorchCategory };
            cardInfo.allowMultiple = false;
        }
        
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The ScorchEffect component also marks that this card has already been applied.
            ScorchEffect existing = player.gameObject.GetComponent<ScorchEffect>();
            if (existing != null)
            {
                // Already has card - don't stack
                return;
            }

            ScreenEdgeBounceHelper.Add(gun);
            // The bounce is added to the current count, so it stacks with bounces from other
            // cards.
            gun.reflects += 1;

            ScorchEffect effect = player.gameObject.AddComponent<ScorchEffect>();
            // Setting owner lets ScorchEffect read the player's BlazingTrailEffect stacks for the
            // burn duration.
            effect.owner = player;

            // Copies the existing spawn list, so the new entries are appended without dropping
            // ones added by other cards.
            List<ObjectsToSpawn> objects = new List<ObjectsToSpawn>(gun.objectsToSpawn);
            
            objects.Add(new ObjectsToSpawn
            {
                AddToProjectile = new GameObject("ScorchHitEffect", typeof(ScorchHitEffect))
            });
            
            objects.Add(new ObjectsToSpawn
            {
                AddToProjectile = new GameObject("ScorchBulletVisual", typeof(ScorchBulletVisual))
            });
            
            gun.objectsToSpawn = objects.ToArray();
        }
        
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ScreenEdgeBounceHelper.Remove(gun);
            
            // Clamped at zero, so removal never leaves a negative bounce count.
            gun.reflects = Mathf.Max(0, gun.reflects - 1);
            
            ScorchEffect effect = player.gameObject.GetComponent<ScorchEffect>();
            if (effect != null)
            {
                // Destroying ScorchEffect also removes its PointEnd hook, through its own
                // OnDestroy.
                Object.Destroy(effect);
            }
        }
        
        protected override string GetTitle() => "Scorch";
        protected override string GetDescription() => "<b><color=#9966CC><size=50>Requires Blazing Trail</size></color></b>\nBullets scatter 9 flames around impact.";
        protected override GameObject GetCardArt() => Assets.ScorchArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                // The +2s shown here matches ScorchEffect.FIRE_DURATION_BONUS.
                positive = true,
                stat = "Fire Duration",
                amount = "+2s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Bounce",
                amount = "+1",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeLib.CardThemeLib.instance.CreateOrGetType("Hidden");
        public override string GetModName() => "BELTAVIK";
    }
}
