/*
 * Calibrate sub-card that, when added, sets the character's jump stat back to base.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateJumpHeightCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Jump Height";
        protected override GameObject CardArt => Assets.CalibrateJumpHeightArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // BaseJump is 1. This resets jump strength, not the number of jumps a Knight adds.
            characterStats.jump = BaseJump;
        }
    }
}
