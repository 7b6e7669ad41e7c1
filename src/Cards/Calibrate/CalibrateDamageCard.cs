/*
 * Calibrate sub-card that, when added, sets the gun's damage multiplier back to base.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateDamageCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Damage";
        protected override GameObject CardArt => Assets.CalibrateDamageArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseDamage is 1, so a gun at 1.3 after a Queen returns to 1.
            gun.damage = BaseDamage;
        }
    }
}
