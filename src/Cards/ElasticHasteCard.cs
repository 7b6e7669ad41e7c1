/*
 * Builds a stackable Elastic sub-card that changes attack speed through its template and counts
 * one hasteStacks per copy on a PainFuelMono the player already has. SetupCard stores the CardInfo
 * that ElasticClass waits for, and the add and remove hooks adjust the counter by one.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticHasteCard : CustomCard 
    {
        /// <summary>
        /// Set in SetupCard; ElasticClass.Init polls it until the card exists.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // Attack speed multiplier of 0.8, which the stat row lists as a +20% attack speed
            // gain.
            gun.attackSpeed = 0.8f;
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // No counting happens unless one of the component-creating Elastic cards was picked
            // first.
            if (painFuel == null) return;
            painFuel.hasteStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null) return;
            // Max(0, …) guards against a negative counter.
            painFuel.hasteStacks = Mathf.Max(0, painFuel.hasteStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Haste";

        protected override string GetDescription() => "While boosted: <color=#FFC94A>+25% attack speed</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticHasteArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { new CardInfoStat { positive = true, stat = "Attack Speed", amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned } };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

        public override string GetModName() => "BELTAVIK";
    }
}
