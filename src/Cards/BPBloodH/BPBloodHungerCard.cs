/*
 * Defines a stackable Blood Pact card that only counts blood hunger stacks on the player's
 * BloodPactMono; it sets no base stats, so the base class's empty ApplyBaseStats runs for it.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodHungerCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodHungerArt;
        protected override string Title => "Blood Pact: Blood Hunger";
        protected override string Description => "<color=#F0B36A>+10s</color> blood buff duration.";
        protected override CardInfoStat[] Stats => new[] { Positive("Buff Duration", "+10s") };
        protected override void AddStack(BloodPactMono mono) => mono.bloodHungerStacks++;
        /// <summary>
        /// Removing a card at 0 stacks gives Mathf.Max(0, -1) = 0, so the count never goes
        /// negative.
        /// </summary>
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodHungerStacks = Mathf.Max(0, mono.bloodHungerStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
