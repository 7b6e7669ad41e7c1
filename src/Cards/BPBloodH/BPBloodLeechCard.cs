/*
 * Defines a stackable Blood Pact buff card that adds one blood leech stack to the player's
 * BloodPactMono when gained, and takes one away, never below zero, when removed.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodLeechCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodLeechArt;
        protected override string Title => "Blood Pact: Blood Leech";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>+50% lifesteal</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Life Steal", "+50%") };
        /// <summary>
        /// Unlike the multiplier cards, this sets lifeSteal to 0.5, which matches the +50% line in
        /// Stats.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.lifeSteal = 0.5f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodLeechStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodLeechStacks = Mathf.Max(0, mono.bloodLeechStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
