/*
 * Calibrate sub-card that, when added, sets the gun's projectile speed back to base.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateBulletSpeedCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Bullet Speed";
        protected override GameObject CardArt => Assets.CalibrateBulletSpeedArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseBulletSpeed is 1, so a projectile speed factor of 1.5 from other cards returns
            // to 1.
            gun.projectileSpeed = BaseBulletSpeed;
        }
    }
}
