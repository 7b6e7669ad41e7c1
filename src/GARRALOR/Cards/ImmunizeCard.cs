/*
 * Card that gives a player an ImmunizeMono and an extra pick from the immunity card list.
 * OnAddCard registers that pick with SubCardPick, using a ref selector on immunizePickStacks and
 * the DalbeVel immunity and non-immunity lists. ExtraPicks hands the same selector to
 * SubCardPick.ExtraPicks. OnReassignCard only makes sure the component exists and does not
 * register the pick again.
 */
using DalbeVel.Effects;
using ModdingUtils.Extensions;
using System.Collections;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ImmunizeCard : CustomCard
    {
        /// <summary>
        /// Filled in by SetupCard, so it stays null until the card has been set up.
        /// </summary>
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.GetAdditionalData().canBeReassigned = false;
            // Several copies are allowed; each add calls SubCardPick.Add again, but
            // GetOrAddComponent keeps one ImmunizeMono per player.
            cardInfo.allowMultiple = true;
            card = cardInfo;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.GetOrAddComponent<ImmunizeMono>();
            // The lambda returns a ref to the stack counter, so SubCardPick can change that field
            // in place.
            SubCardPick.Add(player, d => ref d.immunizePickStacks, DalbeVel.ImmunityCards, DalbeVel.NonImmunityCards);
        }
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.GetOrAddComponent<ImmunizeMono>();
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Destroys the player's single ImmunizeMono if there is one; the removal does nothing
            // else.
            ImmunizeMono mono = player.gameObject.GetComponent<ImmunizeMono>();
            if (mono != null)
            {
                GameObject.Destroy(mono);
            }
        }
        protected override string GetTitle()
        {
            return "Immunize";
        }
        protected override string GetDescription()
        {
            return "Pick an <color=green>Immunity</color> card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.Immunize_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = false,
                    stat = "Block Cooldown",
                    amount = "At least 1.5s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
        internal static IEnumerator ExtraPicks()
        {
            // Must use the same selector as SubCardPick.Add so that both read the same counter.
            return SubCardPick.ExtraPicks(d => ref d.immunizePickStacks);
        }
    }
}
