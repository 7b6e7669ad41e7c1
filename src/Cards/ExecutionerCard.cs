/*
 * Builds an uncommon card that adds a projectile through its template, then on pick multiplies
 * reload time by 0.7 and widens spread by 0.05. It keeps one ExecutionerMono per player whose
 * stackCount tracks the copies held. Removal divides and subtracts the same amounts, decrements
 * the stack, and destroys the component once no stacks remain, so it exists only while at least
 * one copy is held.
 */
using System;
using System.Linq;
using TMPro;
using UnboundLib.Cards;
using UnboundLib;
using UnboundLib.GameModes;
using DalbeVel.Effects;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ExecutionerCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Template value shown in the stat list as +1 bullet.
            gun.numberOfProjectiles = 1;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Multiplicative, so copies compound: 1.0 → 0.7 → 0.49 for two copies. Dividing on
            // removal undoes exactly one step (0.49 / 0.7 = 0.7).
            gunAmmo.reloadTimeMultiplier *= 0.7f;
            // Additive per copy: 0 → 0.05 → 0.10.
            gun.spread += 0.05f;
            var mono = player.gameObject.GetComponent<ExecutionerMono>();
            if (mono != null)
            {
                // A second or later copy reuses the existing component and raises its stack count.
                mono.AddStack();
            }
            else
            {
                var newMono = player.gameObject.AddComponent<ExecutionerMono>();
                // The first copy sets the count directly instead of calling AddStack.
                newMono.stackCount = 1;
            }
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gunAmmo.reloadTimeMultiplier /= 0.7f;
            // Clamped at zero. If other effects left spread below 0.05, removal lands on 0 rather
            // than exactly reversing the add.
            gun.spread = Mathf.Max(0f, gun.spread - 0.05f);
            var mono = player.gameObject.GetComponent<ExecutionerMono>();
            if (mono != null)
            {
                mono.RemoveStack();
                // The <= test also catches a count that has gone below zero.
                if (mono.stackCount <= 0)
                {
                    // Object.Destroy takes effect at the end of the frame, so the component still
                    // exists for the rest of this one.
                    UnityEngine.Object.Destroy(mono);
                }
            }
        }
        protected override string GetTitle()
        {
            return "Executioner";
        }
        protected override string GetDescription()
        {
            return "Your bullets have a small 2% chance to instantly execute enemies.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.ExecutionerArt;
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
                    stat = "Reload Time",
                    amount = "-30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bullets",
                    amount = "+1",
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
