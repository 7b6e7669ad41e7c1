/*
 * Defines a stackable Blood Pact buff card: picking it raises the player's blood edge stack count
 * on the shared BloodPactMono through the base class, and losing it lowers that count.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodEdgeCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodEdgeArt;
        protected override string Title => "Blood Pact: Blood Edge";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>+50% damage</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Damage", "+20%") };
        /// <summary>
        /// A damage multiplier of 1.2 on the card's gun is the +20% line shown in Stats.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.damage = 1.2f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodEdgeStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodEdgeStacks = Mathf.Max(0, mono.bloodEdgeStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
