/*
 * Builds a single-copy Elastic sub-card that sets spread from a PainFuelMono constant and adds one
 * parryStacks to the player's PainFuelMono, creating the component if needed. Like Charge, Pain
 * Fuel and Recoup, it guarantees the component exists, so stack counts from other sub-cards taken
 * afterwards are recorded.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticParryCard : CustomCard 
    {
        /// <summary>
        /// Written by SetupCard; part of the wait condition in ElasticClass.Init.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            // Single copy only, though the effect is still tracked as a counter.
            cardInfo.allowMultiple = false;
            
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // Template spread read from parrySpreadPenalty, even though the stat list is empty.
            gun.spread = PainFuelMono.parrySpreadPenalty;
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
                // Adds the component when this is the first card that needs it.
                painFuel = player.gameObject.AddComponent<PainFuelMono>();
            }
            
            painFuel.parryStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // Removal ignores a missing component and never destroys it.
            if (painFuel != null)
            {
                // Drops the counter by one, floored at zero.
                painFuel.parryStacks = Mathf.Max(0, painFuel.parryStacks - 1);
            }
        }

        protected override string GetTitle()
        {
            return "Elastic: Parry";
        }

        protected override string GetDescription()
        {
            return "While blocking, you <color=#FFC94A>deflect bullets</color> instead of taking damage. If you do not have enough Pain Fuel to deflect, you still take double damage.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.ElasticParryArt;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Empty array, so no stat rows are shown despite the spread change.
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
