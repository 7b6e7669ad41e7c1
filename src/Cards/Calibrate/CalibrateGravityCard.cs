/*
 * Calibrate sub-card that, when added, resets the character's own gravity stat.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateGravityCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Gravity";
        protected override GameObject CardArt => Assets.CalibrateGravityArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This writes the character stat modifier, not the Gravity component passed in and not
            // the gun's bullet gravity.
            characterStats.gravity = BaseGravity;
        }
    }
}
