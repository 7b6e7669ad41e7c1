/*
 * Builds a stackable Elastic sub-card that grants life steal through its template and counts one
 * bloodrushStacks per copy on an existing PainFuelMono. SetupCard stores the built CardInfo for
 * ElasticClass to register, and the add and remove hooks move the counter up and down by one.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticBloodrushCard : CustomCard 
    {
        /// <summary>
        /// Written once by SetupCard; ElasticClass.Init waits for it before registering this card
        /// as an Elastic sub-card.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // Template life steal of 0.2, applied through the card-stat system when the card is
            // taken.
            statModifiers.lifeSteal = 0.2f;
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // No PainFuelMono means this copy is skipped by the counter; the component comes from
            // other Elastic cards.
            if (painFuel == null) return;
            painFuel.bloodrushStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null) return;
            // Decrements by one but never below zero.
            painFuel.bloodrushStacks = Mathf.Max(0, painFuel.bloodrushStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Bloodrush";

        protected override string GetDescription() => "While boosted: <color=#FFC94A>+25% lifesteal</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticBloodrushArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { new CardInfoStat { positive = true, stat = "Life Steal", amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned } };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

        public override string GetModName() => "BELTAVIK";
    }
}
