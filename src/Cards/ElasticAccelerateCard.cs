/*
 * Builds a stackable Elastic sub-card that raises move speed through its card template and, if the
 * player already has a PainFuelMono, records one accelerateStacks per copy held. SetupCard runs
 * once when the card is built and stores its CardInfo, which ElasticClass waits for before
 * registering. OnAddCard and OnRemoveCard keep the counter in step with the copies the player
 * picks up and loses.
 */
using UnityEngine;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class ElasticAccelerateCard : CustomCard 
    {
        /// <summary>
        /// Set by SetupCard; ElasticClass.Init polls this until it is non-null and then registers
        /// the card.
        /// </summary>
        internal static CardInfo card = null;
            
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) 
        {
            card = cardInfo;
            cardInfo.allowMultiple = true;
            // Replaces any earlier category array, so the card carries only the Elastic sub-card
            // category.
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticSubCards };
            // Template multiplier of one plus the shared bonus; a bonus of 0.2 would give 1.2. The
            // stat row below is a literal string and does not read this constant.
            statModifiers.movementSpeed = 1f + PainFuelMono.accelerateMovementBonus;
        }
        
        public override void Callback() 
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            // With no PainFuelMono the copy is not counted. Only the Charge, Pain Fuel, Parry and
            // Recoup cards create that component.
            if (painFuel == null) return;
            painFuel.accelerateStacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) 
        {
            PainFuelMono painFuel = player.gameObject.GetComponent<PainFuelMono>();
            if (painFuel == null) return;
            // Clamped at zero, so removing more copies than were counted cannot make the counter
            // negative.
            painFuel.accelerateStacks = Mathf.Max(0, painFuel.accelerateStacks - 1);
        }

        protected override string GetTitle() => "Elastic: Accelerate";

        /// <summary>
        /// Scales the fraction by 100 and formats it with no decimals, so 0.2 prints as 20.
        /// </summary>
        protected override string GetDescription() => $"While boosted: <color=#FFC94A>+{PainFuelMono.accelerateMovementBonus * 100:0}% move speed</color>.";

        protected override GameObject GetCardArt() => Assets.ElasticAccelerateArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { new CardInfoStat { positive = true, stat = "Move Speed", amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.Some } };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        public override string GetModName() => "BELTAVIK";
    }
}
