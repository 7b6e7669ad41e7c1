/*
 * Defines a stackable Blood Pact buff card whose copies are counted as blood mend stacks on the
 * player's BloodPactMono, through the base class's add and remove hooks.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodMendCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodMendArt;
        protected override string Title => "Blood Pact: Blood Mend";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>+10 health/s</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("HP Regen", "+10") };
        /// <summary>
        /// Sets regen to a flat 10, shown in Stats as +10; the static card field is filled by
        /// SetupCard through SetCardInfo.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.regen = 10f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodMendStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodMendStacks = Mathf.Max(0, mono.bloodMendStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
