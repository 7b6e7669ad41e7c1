/*
 * Defines a stackable Blood Pact buff card that keeps one blood reflex stack per copy on the
 * player's BloodPactMono, driven by the OnAddCard and OnRemoveCard of BloodPactBuffCardBase.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodReflexCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodReflexArt;
        protected override string Title => "Blood Pact: Blood Reflex";
        protected override string Description => "Hit an enemy to empower your next shot by <color=#F0B36A>+50% damage</color>.";
        protected override CardInfoStat[] Stats => new[] { Positive("Damage", "+20%") };
        /// <summary>
        /// The 1.2 damage multiplier is the +20% in Stats; removing a card at 0 stacks leaves the
        /// count at 0.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.damage = 1.2f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodReflexStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodReflexStacks = Mathf.Max(0, mono.bloodReflexStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
