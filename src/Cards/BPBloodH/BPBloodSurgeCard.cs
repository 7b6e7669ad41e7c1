/*
 * Defines a stackable Blood Pact buff card that tracks blood surge stacks on the player's
 * BloodPactMono, raising and lowering them through the abstract hooks of BloodPactBuffCardBase.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BPBloodSurgeCard : BloodPactBuffCardBase
    {
        internal static CardInfo card;
        protected override GameObject CardArt => Assets.BPBloodSurgeArt;
        protected override string Title => "Blood Pact: Blood Surge";
        protected override string Description => "Hit an enemy to gain <color=#F0B36A>+100% bullet speed</color> for 10s.";
        protected override CardInfoStat[] Stats => new[] { Positive("Bullet Speed", "+50%") };
        /// <summary>
        /// A projectileSpeed of 1.5 matches the +50% in Stats; on removal, the stack count is
        /// clamped at zero.
        /// </summary>
        protected override void ApplyBaseStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.projectileSpeed = 1.5f;
        protected override void AddStack(BloodPactMono mono) => mono.bloodSurgeStacks++;
        protected override void RemoveStack(BloodPactMono mono) => mono.bloodSurgeStacks = Mathf.Max(0, mono.bloodSurgeStacks - 1);
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
    }
}
