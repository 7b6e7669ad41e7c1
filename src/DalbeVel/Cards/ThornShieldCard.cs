/*
 * Gives the player a single-pick card whose effect lives in a ThornShieldMono component. Picking
 * the card adds that component, or calls AddStack on it if the player already has one. Removing
 * the card calls RemoveStack and destroys the component once its stackCount is zero or below. The
 * remaining overrides supply the title, description, art, rarity, stat lines, theme and mod name
 * shown on the card.
 */
using UnityEngine;
using HarmonyLib;
using ModdingUtils.Extensions;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class ThornShieldCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The flag is set on the CardInfo during setup, so it describes the card itself rather
            // than any one player's copy.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The component is looked up before anything is added, so repeated additions reuse one
            // ThornShieldMono instead of stacking several components on the player.
            ThornShieldMono existing = player.gameObject.GetComponent<ThornShieldMono>();
            
            if (existing == null)
            {
                // Первый стак - создаем компонент
                player.gameObject.AddComponent<ThornShieldMono>();
            }
            else
            {
                // Не первый стак - просто добавляем стак
                existing.AddStack();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ThornShieldMono thornShield = player.gameObject.GetComponent<ThornShieldMono>();

            if (thornShield != null)
            {
                thornShield.RemoveStack();
                
                // stackCount is read after RemoveStack has run. With one stack the component is
                // destroyed on this removal; with two it survives with one.
                if (thornShield.stackCount <= 0)
                {
                    Object.Destroy(thornShield);
                }
            }
        }
        protected override string GetTitle()
        {
            return "Thorn Shield";
        }
        protected override string GetDescription()
        {
            return "Block to activate Thorns, reflecting 10% damage back to attackers.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.ThornShieldArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardInfoStat[] GetStats()
        {
            // The amounts are fixed display strings and are not computed from any value in this
            // class.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage Reflect",
                    amount = "10%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Effect Duration",
                    amount = "3s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Ability Cooldown",
                    amount = "10s",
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
            return "DRON";
        }
    }
}
