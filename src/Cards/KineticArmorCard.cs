/*
 * Gives the player a stackable card whose effect lives in a KineticArmorMono component on the
 * player object. Taking the first copy creates that component with one stack, and each later copy
 * adds a stack to the same component. Removing a copy takes a stack away, and the component is
 * destroyed once no stacks remain. The damage storing and release happen in the component; this
 * class only manages its lifetime and stack count and supplies the card's display data.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class KineticArmorCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Several copies can be held, but they all share one component on the player, and each
            // copy counts as one stack on it.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            KineticArmorMono existing = player.gameObject.GetComponent<KineticArmorMono>();

            if (existing == null)
            {
                // Первый стак - создаем компонент
                KineticArmorMono mono = player.gameObject.AddComponent<KineticArmorMono>();
                // A new component has its count set straight to one instead of going through
                // AddStack, so the first copy counts as exactly one stack.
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
            KineticArmorMono stack = player.gameObject.GetComponent<KineticArmorMono>();

            if (stack != null)
            {
                stack.RemoveStack();

                // The count is checked after RemoveStack, so the component stays while other
                // copies remain. Removing the last copy brings the count to zero or below, and the
                // component is destroyed.
                if (stack.stackCount <= 0)
                {
                    Object.Destroy(stack);
                }
            }
        }

        protected override string GetTitle()
        {
            return "Kinetic Armor";
        }

        protected override string GetDescription()
        {
            return "Store 25% of damage taken (+15% per stack, up to your bullet damage). Your next shot releases it as bonus damage on hit.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.KineticArmorArt;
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
                    stat = "Damage Stored",
                    amount = "25%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Max Charge",
                    amount = "1 Bullet",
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
