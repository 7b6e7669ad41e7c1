/*
 * Defines a stackable Blood Pact buff card whose pick and removal add and remove one blood flow
 * stack on the player's BloodPactMono, through the hooks BloodPactBuffCardBase calls.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodFlowCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodFlowArt;
        protected override string Title => "Blood Pact: Blood Flow";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>-25% reload time</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Reload Time", "-20%") };
        /// <summary>
        /// A reloadTime of 0.8 is the -20% shown in Stats, and the Mathf.Max in RemoveStack keeps
        /// the stack count from dropping below zero.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.reloadTime = 0.8f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodFlowStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodFlowStacks = Mathf.Max(0, mono.bloodFlowStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
