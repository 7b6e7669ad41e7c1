/*
 * Defines a stackable card that grants a follow-up pick from the Balance category. Taking it
 * passes SubCardPick.Add a ref accessor for the balancePickStacks counter, together with the
 * BalanceCard and NonBalanceCard categories. ExtraPicks hands the same accessor to
 * SubCardPick.ExtraPicks. The static card field keeps the CardInfo from the most recent SetupCard
 * call.
 */
using ModdingUtils.Extensions;
using System.Collections;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class PhenomenalBalance : CustomCard
    {
        /// <summary>
        /// Stays null until SetupCard runs, and each call to SetupCard overwrites it.
        /// </summary>
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.GetAdditionalData().canBeReassigned = false;
            // Several copies can be held, and each pick calls SubCardPick.Add again with the same
            // counter.
            cardInfo.allowMultiple = true;
            card = cardInfo;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The lambda returns a reference into the data object, not a copy, so SubCardPick can
            // change balancePickStacks in place.
            SubCardPick.Add(player, d => ref d.balancePickStacks, DalbeVel.BalanceCard, DalbeVel.NonBalanceCard);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }
        protected override string GetTitle()
        {
            return "Phenomenal Balance";
        }
        protected override string GetDescription()
        {
            return "Pick a <color=#E8D27A>Balance</color> card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.PhenomenalBalance_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
        public override string GetModName()
        {
            return "GARRALOR";
        }
        internal static IEnumerator ExtraPicks()
        {
            // Reads the same balancePickStacks counter that OnAddCard passes to SubCardPick.Add.
            return SubCardPick.ExtraPicks(d => ref d.balancePickStacks);
        }
    }
}
