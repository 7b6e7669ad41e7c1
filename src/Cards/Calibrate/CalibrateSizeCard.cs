/*
 * Calibrate sub-card that, when added, sets the character's size multiplier back to 1.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateSizeCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Size";
        protected override GameObject CardArt => Assets.CalibrateSizeArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            characterStats.sizeMultiplier = BaseSize;
            // This is called right after the new size is written, the same step the HP card takes
            // after changing health.
            characterStats.WasUpdated();
        }
    }
}
