/*
 * Calibrate sub-card that, when added, resets the block cooldown to its base values.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateBlockCooldownCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "Block Cooldown";
        protected override GameObject CardArt => Assets.CalibrateBlockCooldownArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Both parts are reset, the multiplier to 1 and the added time to 0. Leaving either
            // one changed would keep the cooldown off its base.
            block.cdMultiplier = BaseBlockCooldownMultiplier;
            block.cdAdd = BaseBlockCooldownAdd;
        }
    }
}
