/*
 * Calibrate sub-card that, when added, resets reload time to its base values.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateReloadSpeedCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Reload Speed";
        protected override GameObject CardArt => Assets.CalibrateReloadSpeedArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Reload time is reset in both parts, the multiplier to 1 and the added time to 0.
            // Resetting only one would leave the other's change in place.
            gunAmmo.reloadTimeMultiplier = BaseReloadTimeMultiplier;
            gunAmmo.reloadTimeAdd = BaseReloadTimeAdd;
        }
    }
}
