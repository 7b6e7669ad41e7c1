/*
 * This card gives the player an extra pick from the Calibrate sub-cards rather than changing stats
 * itself. OnAddCard passes SubCardPick.Add the player, a by-reference accessor to the
 * calibrateStacks counter and the reset and non-reset categories. ExtraPicks hands the same
 * accessor to SubCardPick.ExtraPicks.
 */
using ModdingUtils.Extensions;
using System.Collections;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateCard : CustomCard
    {
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The card is kept out of card reassignment, so a reassign does not run OnAddCard
            // again.
            cardInfo.GetAdditionalData().canBeReassigned = false;
            cardInfo.allowMultiple = true;
            // The CardInfo is kept in a static field so it can be used outside SetupCard.
            card = cardInfo;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The ref-returning lambda lets SubCardPick read and change calibrateStacks in place
            // on the object it is given.
            SubCardPick.Add(player, d => ref d.calibrateStacks, DalbeVel.ResetCards, DalbeVel.NonResetCards);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }
        protected override string GetTitle()
        {
            return "Calibrate";
        }
        protected override string GetDescription()
        {
            return "Pick a <color=#7FD8FF>Calibrate</color> card: set one stat back to its base value.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.CalibrateArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            // There are no stat lines, because the card's effect is the extra pick.
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
        internal static IEnumerator ExtraPicks()
        {
            return SubCardPick.ExtraPicks(d => ref d.calibrateStacks);
        }
    }
}
