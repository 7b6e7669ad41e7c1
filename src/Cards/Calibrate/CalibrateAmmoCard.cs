/*
 * Calibrate sub-card for ammo. When it is added, it sets the player's maximum ammo back to the
 * base value.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateAmmoCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Ammo";
        protected override GameObject CardArt => Assets.CalibrateAmmoArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseAmmo is 3, so a gun at 7 max ammo drops to 3.
            gunAmmo.maxAmmo = BaseAmmo;
        }
    }
}
