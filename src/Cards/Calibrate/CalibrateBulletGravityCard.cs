/*
 * Calibrate sub-card that, when added, resets the gravity applied to the player's bullets.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateBulletGravityCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Bullet Gravity";
        protected override GameObject CardArt => Assets.CalibrateBulletGravityArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This is the gun's bullet gravity, which is separate from the character gravity that
            // the Gravity card resets.
            gun.gravity = BaseBulletGravity;
        }
    }
}
