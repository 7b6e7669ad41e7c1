/*
 * Shared base for the Calibrate sub-cards. Each subclass names one stat, supplies its art and
 * writes that stat back to a base value. SetupCard marks every sub-card as stackable, puts it in
 * the ResetCards category and hands its CardInfo to the subclass through SetCardInfo. When a
 * player gets the card, OnAddCard calls ResetStat once, and removing the card changes nothing
 * back. The title, description and stat line are all built from StatName.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public abstract class CalibrateSubCardBase : CustomCard
    {
        // The values a fresh player starts a match with.
        protected const float BaseSpread = 0f;
        protected const float BaseSize = 1f;
        protected const int BaseBounces = 0;
        protected const float BaseMovementSpeed = 1f;
        protected const float BaseDamage = 1f;
        /// <summary>
        /// BaseAmmo and BaseBounces are ints because the fields they reset hold whole counts.
        /// </summary>
        protected const int BaseAmmo = 3;
        protected const float BaseBulletLifetime = 0f;
        protected const float BaseBulletSpeed = 1f;
        protected const float BaseReloadTimeMultiplier = 1f;
        protected const float BaseReloadTimeAdd = 0f;
        protected const float BaseBlockCooldownMultiplier = 1f;
        protected const float BaseBlockCooldownAdd = 0f;
        protected const float BaseBulletGravity = 1f;
        protected const float BaseJump = 1f;
        protected const float BaseMaxHealth = 100f;
        /// <summary>
        /// Unlike most of the multipliers here, the attack speed base is 0.3, not 1.
        /// </summary>
        protected const float BaseAttackSpeed = 0.3f;
        protected const float BaseGravity = 1f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // This replaces any existing categories with the single ResetCards category, which
            // CalibrateCard passes to SubCardPick.Add.
            cardInfo.categories = new CardCategory[] { DalbeVel.ResetCards };
            // Each subclass stores its own CardInfo in its static card field through this call.
            SetCardInfo(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ResetStat(player, gun, gunAmmo, data, gravity, block, characterStats);
        }

        /// <summary>
        /// Left empty, so removing a sub-card does not restore the value the stat had before the
        /// reset.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected abstract void ResetStat(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        protected abstract string StatName { get; }
        protected abstract GameObject CardArt { get; }
        protected abstract void SetCardInfo(CardInfo cardInfo);

        /// <summary>
        /// For a StatName of HP this gives the title Calibrate: HP.
        /// </summary>
        protected override string GetTitle() => "Calibrate: " + StatName;
        protected override string GetDescription() => "Set your " + StatName + " back to its base value.";
        protected override GameObject GetCardArt() => CardArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = StatName,
                    amount = "Base",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "BELTAVIK";
    }
}
