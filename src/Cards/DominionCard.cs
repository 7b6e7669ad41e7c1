/*
 * Grants the holder an extra card pick and keeps a DominionMono on the player while any copy is
 * held. Each add records a pick through SubCardPick against the player's dominionPickStacks
 * counter, passing the aura and non-aura card lists. ExtraPicks returns the coroutine that
 * SubCardPick builds from the same counter. Reassignment restores only the component, and removal
 * destroys the component with the last copy.
 */
using DalbeVel.Effects;
using ModdingUtils.Extensions;
using System.Collections;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class DominionCard : CustomCard
    {
        /// <summary>
        /// Set in SetupCard so that other code can reach this card's CardInfo through a static
        /// field.
        /// </summary>
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Marked as not reassignable in ModdingUtils' additional card data, and allowed to
            // stack.
            cardInfo.GetAdditionalData().canBeReassigned = false;
            cardInfo.allowMultiple = true;
            card = cardInfo;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The ref-returning lambda lets SubCardPick read and update the dominionPickStacks
            // field in place, not a copy of its value.
            SubCardPick.Add(player, d => ref d.dominionPickStacks, DalbeVel.AuraCards, DalbeVel.NonAuraCards);
            // One component serves all copies, so later copies only add picks.
            if (player.gameObject.GetComponent<DominionMono>() == null)
            {
                player.gameObject.AddComponent<DominionMono>();
            }
        }
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Given back after another card's removal: no extra pick, but the mono stays with the card.
            if (player.gameObject.GetComponent<DominionMono>() == null)
            {
                player.gameObject.AddComponent<DominionMono>();
            }
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The card being removed still counts here: destroy the mono with the last copy only.
            if (CardCheck.Amount(player, GetTitle()) > 1)
            {
                return;
            }
            DominionMono mono = player.gameObject.GetComponent<DominionMono>();
            if (mono != null)
            {
                Object.Destroy(mono);
            }
        }
        protected override string GetTitle()
        {
            return "Dominion";
        }
        protected override string GetDescription()
        {
            // The color tag is rich-text markup; the word "Aura" is rendered in that hex color.
            return "Pick an <color=#B266FF>Aura</color> card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.Dominion_Art;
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
                    stat = "Min Block Cooldown",
                    amount = "1.5s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        public override string GetModName()
        {
            return "GARRALOR";
        }
        internal static IEnumerator ExtraPicks()
        {
            // This uses the same counter accessor as OnAddCard, so the picks recorded there are
            // the ones this coroutine reads.
            return SubCardPick.ExtraPicks(d => ref d.dominionPickStacks);
        }
    }
}
