/*
 * Builds a single-copy Elastic sub-card that ensures the player has a PainFuelMono and adds one
 * painFuelStacks to it. It is one of the cards that create the component, which the stack-only
 * sub-cards depend on. Removal decrements the counter but leaves the component attached.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticPainFuelCard : CustomCard 
    {
        /// <summary>
        /// Stored during setup; ElasticClass.Init waits until it is set.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            // Only one copy is offered, yet the effect is kept as a counter rather than a flag.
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
                // Created on first need so later sub-cards that require the component can record
                // their stacks.
                painFuel = player.gameObject.AddComponent<PainFuelMono>();
            }
            
            // Incremented after the component is guaranteed to exist, so this card is always
            // counted.
            painFuel.painFuelStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // Does nothing if the component is already gone.
            if (painFuel != null)
            {
                // Clamped so the counter never goes below zero.
                painFuel.painFuelStacks = Mathf.Max(0, painFuel.painFuelStacks - 1);
            }
        }

        protected override string GetTitle()
        {
            return "Elastic: Pain Fuel";
        }

        protected override string GetDescription()
        {
            return "Once your Charges are used, the remaining Pain Fuel is spent to <color=#FFC94A>shoot tiny bullets</color> more frequently. Also provides <color=#FFC94A>15% reload reduction</color> per seconds.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.ElasticPainFuelArt;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // A single literal stat row; no value is read from PainFuelMono here.
            return new CardInfoStat[] {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Reload Bonus ",
                    amount = "+15% per sec",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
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
