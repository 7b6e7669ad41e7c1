/*
 * Calibrate sub-card that, when added, sets the gun's bounce count back to base.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateBouncesCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Bounces";
        protected override GameObject CardArt => Assets.CalibrateBouncesArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseBounces is 0, so a gun with 2 bounces from a Bishop loses both of them.
            gun.reflects = BaseBounces;
        }
    }
}
