/*
 * Defines the Soul Piercer card, whose piercing behaviour lives in SoulPiercerMono. Adding the
 * card either attaches that component or calls AddStack on the existing one. Removing it calls
 * RemoveStack and destroys the component once stackCount is zero or lower. The card sets no stats
 * itself.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class SoulPiercerCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Reuses an existing component, so repeated adds raise the count instead of attaching
            // a second component.
            SoulPiercerMono existing = player.gameObject.GetComponent<SoulPiercerMono>();
            if (existing == null)
            {
                player.gameObject.AddComponent<SoulPiercerMono>();
            }
            else
            {
                existing.AddStack();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SoulPiercerMono stack = player.gameObject.GetComponent<SoulPiercerMono>();
            if (stack != null)
            {
                stack.RemoveStack();
                // The stack count is read after RemoveStack. The component survives while copies
                // remain; destroying it ends the piercing.
                if (stack.stackCount <= 0)
                {
                    Object.Destroy(stack);
                }
            }
        }

        protected override string GetTitle() => "Soul Piercer";
        /// <summary>
        /// Display text describing what SoulPiercerMono does; this class only attaches and removes
        /// it.
        /// </summary>
        protected override string GetDescription() => "Your bullets pierce through players, damaging each one in their path. Blocks still stop them.";
        protected override GameObject GetCardArt() => Assets.SoulPiercerArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// An empty array, so the card shows no stat lines.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "BELTAVIK";
    }
}
