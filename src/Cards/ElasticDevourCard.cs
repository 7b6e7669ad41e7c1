/*
 * Builds a stackable Elastic sub-card that raises attack speed and damage through its template and
 * counts one devourStacks per copy on an existing PainFuelMono. SetupCard derives the damage
 * multiplier from a PainFuelMono constant and stores the CardInfo for ElasticClass. The add and
 * remove hooks keep the counter in step with the copies held.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticDevourCard : CustomCard 
    {
        /// <summary>
        /// Set during SetupCard and polled by ElasticClass.Init before registration.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // Attack speed multiplier of 0.5, which the stat list presents as +100% attack speed.
            gun.attackSpeed = 0.5f;
            // One plus the base bonus; a bonus of 3 would give 4, which is the +300% form the stat
            // row uses.
            gun.damage = 1f + PainFuelMono.baseDevourDamageBonus;
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // Without a PainFuelMono the copy only applies its template stats and is not counted.
            if (painFuel == null) return;
            painFuel.devourStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null) return;
            // Never lets the counter go below zero.
            painFuel.devourStacks = Mathf.Max(0, painFuel.devourStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Devour";

        /// <summary>
        /// Prints devourDamagePerSecond as it is, rounded with no decimals and not scaled by 100,
        /// so 12.4 would read 12.
        /// </summary>
        protected override string GetDescription() => $"While boosted: <color=#FFC94A>+{PainFuelMono.devourDamagePerSecond:0}% damage/s</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticDevourArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Attack Speed", amount = "+100%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true, stat = "Damage", amount = "+300%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true, stat = "Damage Growth", amount = "+10%/stack/s", simepleAmount = CardInfoStat.SimpleAmount.Some }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        public override string GetModName() => "BELTAVIK";
    }
}
