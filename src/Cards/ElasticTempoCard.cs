/*
 * Builds a stackable Elastic sub-card that shortens reload time through its template and counts
 * one tempoStacks per copy on an existing PainFuelMono. SetupCard stores the CardInfo that
 * ElasticClass polls, and the add and remove hooks keep the counter in step.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticTempoCard : CustomCard 
    {
        /// <summary>
        /// Written in SetupCard and read by ElasticClass.Init.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // Reload time multiplier of 0.8; a 2 s reload becomes 1.6 s.
            gun.reloadTime = 0.8f;
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // No component means no stack is counted for this copy.
            if (painFuel == null) return;
            painFuel.tempoStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null) return;
            // Clamped so it never goes below zero.
            painFuel.tempoStacks = Mathf.Max(0, painFuel.tempoStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Tempo";

        protected override string GetDescription() => "While boosted: <color=#FFC94A>-25% reload time</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticTempoArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { new CardInfoStat { positive = true, stat = "Reload Time", amount = "-20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned } };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

        public override string GetModName() => "BELTAVIK";
    }
}
