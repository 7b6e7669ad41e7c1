/*
 * Calibrate sub-card that, when added, resets the bullet range stat held in destroyBulletAfter.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateBulletRangeCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Bullet Range";
        protected override GameObject CardArt => Assets.CalibrateBulletRangeArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This writes BaseBulletLifetime, which is 0, over whatever range other cards have
            // built up on the gun.
            gun.destroyBulletAfter = BaseBulletLifetime;
        }
    }
}
