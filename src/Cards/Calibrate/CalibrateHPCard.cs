/*
 * Calibrate sub-card that, when added, sets max health back to base and keeps current health
 * within the new maximum.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class CalibrateHPCard : CalibrateSubCardBase
    {
        internal static CardInfo card;
        protected override string StatName => "HP";
        protected override GameObject CardArt => Assets.CalibrateHealthArt;
        protected override void SetCardInfo(CardInfo cardInfo) => card = cardInfo;
        protected override void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            data.maxHealth = BaseMaxHealth;
            // Current health is clamped to the new maximum: at 150 of 180 it becomes 100 of 100,
            // while at 60 it stays 60.
            data.health = Mathf.Min(data.health, data.maxHealth);
            characterStats.WasUpdated();
        }
    }
}
