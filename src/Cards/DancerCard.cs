/*
 * Keeps one DancerMono on the player that counts the Dancer cards held. The first copy adds the
 * component with stackCount 1, each later copy calls AddStack, and each removal calls RemoveStack
 * and destroys the component once the count falls to zero or below. This class only keeps that
 * count in step with the cards.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class DancerCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies may stack; each one passes through OnAddCard and adds to the same component.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            DancerMono existing = player.gameObject.GetComponent<DancerMono>();

            if (existing == null)
            {
                // Первый стак - создаем компонент
                DancerMono mono = player.gameObject.AddComponent<DancerMono>();
                mono.stackCount = 1;
            }
            else
            {
                // Не первый стак - просто добавляем стак
                existing.AddStack();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            DancerMono dancer = player.gameObject.GetComponent<DancerMono>();

            // With no component there is nothing to count down, so the removal does nothing.
            if (dancer != null)
            {
                dancer.RemoveStack();

                // Zero or below ends it, so a count pushed under zero still removes the component.
                if (dancer.stackCount <= 0)
                {
                    // Destroying the component lets a later copy start a fresh one with stackCount
                    // 1.
                    Object.Destroy(dancer);
                }
            }
        }

        protected override string GetTitle()
        {
            return "Dancer";
        }

        protected override string GetDescription()
        {
            return "Chance to dodge incoming bullets. +15% per stack, up to 60%.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.Dancer_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Dodge Chance",
                    amount = "15%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
