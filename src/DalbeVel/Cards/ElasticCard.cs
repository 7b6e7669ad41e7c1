/*
 * Defines a common, single-copy card that sets a 1.5 health multiplier and attaches PainFuelMono
 * to the player who takes it. The component is removed again when the card is removed.
 */
using ClassesManagerReborn.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ElasticCard : CustomCard
    {
        /// <summary>
        /// Set in SetupCard to keep this card's CardInfo.
        /// </summary>
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            // A multiplier of 1.5, shown as +50% in GetStats.
            statModifiers.health = 1.5f;
            card = cardInfo;
        }
        public override void Callback()
        {
            // Adds ClassNameMono without setting a class name.
            gameObject.GetOrAddComponent<ClassNameMono>();
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The check stops a second component from being added if one is already there.
            if (player.gameObject.GetComponent<Effects.PainFuelMono>() == null)
                player.gameObject.AddComponent<Effects.PainFuelMono>();
            
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var comp = player.gameObject.GetComponent<Effects.PainFuelMono>();
            // DestroyImmediate removes the component at once rather than at the end of the frame.
            if (comp != null)
                UnityEngine.Object.DestroyImmediate(comp);
            
        }
        protected override string GetTitle()
        {
            return "Elastic";
        }
        protected override string GetDescription()
        {
            // The :0 format prints the numbers without decimals, giving +25% and +50%.
            return $"On hit: gain boost <color=#FFC94A>+{25f:0}% move speed, +{50f:0}% damage</color>.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.ElasticArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Health",
                    amount = "+50%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Boost Duration",
                    amount = $"{5f}s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
            
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
