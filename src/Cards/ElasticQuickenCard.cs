/*
 * Builds a stackable Elastic sub-card that raises projectile speed through its template using a
 * PainFuelMono constant, and counts one quickenStacks per copy on an existing PainFuelMono. The
 * CardInfo saved in SetupCard lets ElasticClass know the card is built.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticQuickenCard : CustomCard 
    {
        /// <summary>
        /// Null until SetupCard runs; polled by ElasticClass.Init.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // One plus the bonus; a bonus of 0.15 would give a 1.15 speed multiplier.
            gun.projectileSpeed = 1f + PainFuelMono.quickenBulletSpeedBonus;
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono mono = player.gameObject.GetComponent<PainFuelMono>();
            // Returns early when the component is absent, so this copy is not counted.
            if (mono == null) return;
            mono.quickenStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono mono = player.gameObject.GetComponent<PainFuelMono>();
            if (mono == null) return;
            // Decrement floored at zero.
            mono.quickenStacks = Mathf.Max(0, mono.quickenStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Quicken";

        /// <summary>
        /// The bonus times 100 is rounded with no decimals for display.
        /// </summary>
        protected override string GetDescription() => $"While boosted: <color=#FFC94A>+{PainFuelMono.quickenBulletSpeedBonus * 100:0}% bullet speed</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticQuickenArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { new CardInfoStat { positive = true, stat = "Bullet Speed", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.Some } };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        public override string GetModName() => "BELTAVIK";
    }
}
