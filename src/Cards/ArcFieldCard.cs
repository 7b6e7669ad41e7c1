/*
 * Defines a card whose whole effect is an ArcFieldMono component on its holder. OnAddCard attaches
 * one unless the player already has it, and OnRemoveCard destroys it. SetupCard replaces the
 * card's categories with the single ArcFieldCategory from the DalbeVel class and forbids holding
 * the card twice. The card shows no stat rows, uses the theme type named "Hidden" and takes its
 * art from Assets.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class ArcFieldCard : CustomCard
    {
        public static CardInfo cardInfoSelf;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Assigns a new array, so any category set before this is dropped.
            cardInfo.categories = new CardCategory[] { DalbeVel.ArcFieldCategory };
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The check keeps one component per player even if the card is added again.
            if (player.gameObject.GetComponent<ArcFieldMono>() == null)
            {
                player.gameObject.AddComponent<ArcFieldMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ArcFieldMono mono = player.gameObject.GetComponent<ArcFieldMono>();
            if (mono != null)
            {
                // Only the component is destroyed; the player keeps its GameObject and every other
                // component.
                UnityEngine.Object.Destroy(mono);
            }
        }

        protected override string GetTitle()
        {
            return "Arc Field";
        }

        protected override string GetDescription()
        {
            return "<b><color=#9966CC><size=50>Requires Thunder Core + Planet</size></color></b>\nA lightning field around you strikes enemies in sight within 3m of your body for 1% of their max HP every 0.15s.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.ArcFieldArt;
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        /// <summary>
        /// An empty array, so the card face shows no stat rows.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            // Gets the theme type named "Hidden", creating it through CardThemeLib if it does not
            // exist yet.
            return CardThemeLib.CardThemeLib.instance.CreateOrGetType("Hidden", null);
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
