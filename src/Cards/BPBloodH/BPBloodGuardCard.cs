/*
 * Defines a stackable Blood Pact buff card that counts one blood guard stack per copy held on the
 * player's BloodPactMono, with the base class calling AddStack and RemoveStack.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodGuardCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodGuardArt;
        protected override string Title => "Blood Pact: Blood Guard";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>-25% block cooldown</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Block Cooldown", "-20%") };
        /// <summary>
        /// Sets the block cooldown multiplier to 0.8, the -20% line in Stats; when no copies are
        /// left, the stack count stays clamped at 0.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => block.cdMultiplier = 0.8f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodGuardStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodGuardStacks = Mathf.Max(0, mono.bloodGuardStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
