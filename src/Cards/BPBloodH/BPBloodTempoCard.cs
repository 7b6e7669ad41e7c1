/*
 * Defines a stackable Blood Pact buff card that records blood tempo stacks on the player's
 * BloodPactMono as copies are gained and lost, through the base class's hooks.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodTempoCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodTempoArt;
        protected override string Title => "Blood Pact: Blood Tempo";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>+25% attack speed</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Attack Speed", "+20%") };
        /// <summary>
        /// Sets attackSpeed to 0.8, which Stats shows as +20% attack speed; Mathf.Max keeps the
        /// stack count at 0 or above.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.attackSpeed = 0.8f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodTempoStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodTempoStacks = Mathf.Max(0, mono.bloodTempoStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
