/*
 * Builds a stackable Elastic sub-card that lowers damage through its template and counts one
 * reflexStacks per copy on an existing PainFuelMono. SetupCard saves the CardInfo for
 * ElasticClass, and the add and remove hooks keep the counter matching the copies held.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticReflexCard : CustomCard 
    {
        /// <summary>
        /// Populated in SetupCard; polled by ElasticClass.Init.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            // Damage multiplier of 0.7 per copy, shown as -30%.
            gun.damage = 0.7f;
            
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // Returns early if no PainFuelMono exists, so this copy is then not counted.
            if (painFuel == null) return;
            painFuel.reflexStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null) return;
            // Counter floored at zero.
            painFuel.reflexStacks = Mathf.Max(0, painFuel.reflexStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Reflex";

        /// <summary>
        /// Shows reflexDamageBonus times 100 as a whole number.
        /// </summary>
        protected override string GetDescription() => $"While boosted: <color=#FFC94A>+{PainFuelMono.reflexDamageBonus * 100:0}% damage</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticReflexArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { new CardInfoStat { positive = false, stat = "Damage", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.Some } };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        public override string GetModName() => "BELTAVIK";
    }
}
