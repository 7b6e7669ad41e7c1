/*
 * Calibrate sub-card that, when added, sets the character's movement speed back to base.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateMovementSpeedCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Movement Speed";
        protected override GameObject CardArt => Assets.CalibrateMovementSpeedArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseMovementSpeed is 1, so the 1.15 a Knight gives returns to 1.
            characterStats.movementSpeed = BaseMovementSpeed;
        }
    }
}
