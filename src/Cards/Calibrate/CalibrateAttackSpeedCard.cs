/*
 * Calibrate sub-card that, when added, puts the gun's attack speed back to its base value.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateAttackSpeedCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Attack Speed";
        protected override GameObject CardArt => Assets.CalibrateAttackSpeedArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseAttackSpeed is 0.3, so a gun at 0.255 returns to 0.3.
            gun.attackSpeed = BaseAttackSpeed;
        }
    }
}
