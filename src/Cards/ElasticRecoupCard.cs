/*
 * Builds a single-copy Elastic sub-card that turns on the hasRecoup flag of the player's
 * PainFuelMono, creating the component if this is the first card to need it. Removal clears the
 * flag and leaves the component in place. The card has no stat changes of its own.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticRecoupCard : CustomCard 
    {
        /// <summary>
        /// Set by SetupCard; ElasticClass.Init waits until it is non-null.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            // Only one copy is allowed, matching the bool flag rather than a counter.
            cardInfo.allowMultiple = false;
            
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null)
            {
                // Creating the component here lets stack-only sub-cards taken afterwards record
                // their counts.
                painFuel = player.gameObject.AddComponent<PainFuelMono>();
            }
            
            // A flag, so holding the card is all that matters, not how many times it was added.
            painFuel.hasRecoup = true;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // A missing component is tolerated on removal.
            if (painFuel != null)
            {
                painFuel.hasRecoup = false;
            }
        }

        protected override string GetTitle()
        {
            return "Elastic: Recoup";
        }

        protected override string GetDescription()
        {
            return "Pain Fuel is continuously charged from <color=#FFC94A>outgoing damage</color>. <color=#FFC94A>40%</color> of damage dealt is converted into Pain Fuel.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.ElasticRecoupArt;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Empty array; the effect is described only in the text.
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
