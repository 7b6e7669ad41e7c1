/*
 * Card that a player can hold once and that cannot be reassigned. Its whole effect is adding a
 * VampireCastleOnBlock component to the player on pickup and destroying it on removal. Its
 * description's +25% and +75% match the modifiers VampireCastleMono sets.
 */
using ClassesManagerReborn;
using ClassesManagerReborn.Util;
using ModdingUtils.Extensions;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    internal class VampireCastleCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Duplicates are blocked, so OnAddCard and OnRemoveCard each deal with one
            // VampireCastleOnBlock per player.
            cardInfo.allowMultiple = false;
            cardInfo.GetAdditionalData().canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // No card stats are changed; all behaviour lives in this component.
            player.gameObject.AddComponent<VampireCastleOnBlock>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Searches the same player object that OnAddCard added the component to.
            Object.Destroy(player.transform.gameObject.GetComponent<VampireCastleOnBlock>());
        }

        protected override string GetTitle()
        {
            return "Vampire Castle";
        }

        protected override string GetDescription()
        {
            return "Blocking gives you +25% DMG, Health, Projectile Speed and +75% Lifesteel.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.VampireCastleArt;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        /// <summary>
        /// Display text only; this class sets neither the duration nor the cooldown.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Ability Duration",
                    amount = "5s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Ability Cooldown",
                    amount = "10s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
