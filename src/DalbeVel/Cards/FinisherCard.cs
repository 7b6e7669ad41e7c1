/*
 * Defines the Finisher card, whose bonuses all come from FinisherEffect. Adding a copy increments
 * that player's static stack count and attaches one shared FinisherEffect. Removing a copy only
 * decrements the count, and the effect clears its modifiers once the count reaches zero. The stat
 * lines shown on the card match what FinisherEffect.SetupModifiers grants for a single stack.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils;
using CardThemeLib.API;

namespace DalbeVel.Cards
{
    class FinisherCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The stack is counted before the component is attached, so the effect already reads a
            // nonzero count on its first update.
            FinisherEffect.AddStack(player);
            // Only one FinisherEffect is kept per player; extra copies raise the shared stack
            // count instead of adding components.
            if (player.gameObject.GetComponent<FinisherEffect>() == null)
            {
                player.gameObject.AddComponent<FinisherEffect>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The component is left in place; with zero stacks its OnUpdate clears active
            // modifiers and returns early.
            FinisherEffect.RemoveStack(player);
        }

        protected override string GetTitle()
        {
            return "Finisher";
        }
        protected override string GetDescription()
        {
            return "Gives buffs when there is an enemy with 50% HP or lower.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.FinisherArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardInfoStat[] GetStats()
        {
            // These are display text only: one stack gives move speed x1.25 and damage, projectile
            // speed and max ammo x2 in FinisherEffect.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Move Speed",
                    amount = "+25%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+100%",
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
                    positive = true,
                    stat = "Ammo",
                    amount = "+100%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
