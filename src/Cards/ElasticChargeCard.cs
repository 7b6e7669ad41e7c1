/*
 * Builds a single-copy Elastic sub-card that switches on the isCharging flag of the player's
 * PainFuelMono. It creates that component if no earlier card has, which lets the stack-only
 * sub-cards start recording counts. The card changes no stats; it only sets the category and the
 * Elastic class label.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticChargeCard : CustomCard 
    {
        /// <summary>
        /// Set by SetupCard; one of the references ElasticClass.Init waits on.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            // Only one copy is allowed, which matches the single bool flag set in OnAddCard.
            cardInfo.allowMultiple = false;
            
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            // Get or add PainFuel component to the player
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null)
            {
                // Creating the component here is what lets other sub-cards count stacks, since
                // their OnAddCard returns early when it is missing.
                painFuel = player.gameObject.AddComponent<PainFuelMono>();
            }
            
            // A flag rather than a counter, so it reflects only whether the card is held.
            painFuel.isCharging = true;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // Removal tolerates a missing component and leaves it in place, so counters other
            // cards keep on it survive.
            if (painFuel != null)
            {
                painFuel.isCharging = false;
            }
        }

        protected override string GetTitle()
        {
            return "Elastic: Charge";
        }

        protected override string GetDescription()
        {
            return "Pain Fuel is drawn from damage taken. While Pain Fuel > 0, your next shot is <color=#FFC94A>x2 damage</color> (30% chance for x3 damage).";
        }

        protected override GameObject GetCardArt()
        {
            return null;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Empty array, so the card shows no stat rows.
            return new CardInfoStat[] {};
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
