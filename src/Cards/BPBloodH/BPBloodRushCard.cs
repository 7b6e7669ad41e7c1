/*
 * Defines a stackable Blood Pact buff card that counts blood rush stacks on the player's
 * BloodPactMono, adding one for each copy gained and removing one, clamped at zero, for each copy
 * lost.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodRushCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodRushArt;
        protected override string Title => "Blood Pact: Blood Rush";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>+25% move speed</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Move Speed", "+20%") };
        /// <summary>
        /// A movementSpeed of 1.2 is the +20% move speed given in Stats.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.movementSpeed = 1.2f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodRushStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodRushStacks = Mathf.Max(0, mono.bloodRushStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
