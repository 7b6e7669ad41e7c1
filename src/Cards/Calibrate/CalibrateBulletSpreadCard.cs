/*
 * Calibrate sub-card that, when added, resets the spread of the gun's bullets.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateBulletSpreadCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Bullet Spread";
        protected override GameObject CardArt => Assets.CalibrateSpreadArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseSpread is 0, so any spread gained from other cards is removed entirely rather
            // than reduced.
            gun.spread = BaseSpread;
        }
    }
}
