/*
 * Defines the Rollback card, which gives the player a RollbackMono component and removes that
 * component when the card is taken away. The card tags itself with the Rollback category and then
 * blacklists that category for its holder. As a result, no further cards in the category are
 * offered to that player once one is held. The description states that the card requires
 * Backtrack.
 */
using System.Linq;
using BepInEx;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Extensions;
using CardThemeLib;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class RollbackCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Putting the card in RollbackCategory is what lets the blacklist in OnAddCard hide it
            // after it is taken.
            cardInfo.categories = new CardCategory[] { DalbeVel.RollbackCategory };
            cardInfo.allowMultiple = false;
        }
        
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Block this category from appearing
            if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(DalbeVel.RollbackCategory))
            {
                player.data.stats.GetAdditionalData().blacklistedCategories.Add(DalbeVel.RollbackCategory);
            }
            
            // Add component if it doesn't exist
            RollbackMono rollback = player.gameObject.GetComponent<RollbackMono>();
            // An existing component is left untouched, so another add does not change its
            // stackCount.
            if (rollback == null)
            {
                var roll = player.gameObject.AddComponent<RollbackMono>();
                // stackCount is set to 1 only on a newly created component.
                roll.stackCount = 1;
            }
        }
        
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var rollback = player.gameObject.GetComponent<RollbackMono>();
            if (rollback != null)
            {
                // Destroying the component is the only undo step here; the category stays
                // blacklisted.
                UnityEngine.Object.Destroy(rollback);
            }
        }
        
        protected override string GetTitle() => "Rollback";
        /// <summary>
        /// Rich-text tags show the requirement line larger and coloured, above the ability text.
        /// </summary>
        protected override string GetDescription() => "<b><color=#9966CC><size=50>Requires Backtrack</size></color></b>\nBlock to restore your health up to 3s back.";
        protected override GameObject GetCardArt() => Assets.RollbackArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] 
        {
            new CardInfoStat 
            {
                // Shown as a drawback; the 25s cooldown is display text only.
                positive = false,
                stat = "Ability Cooldown",
                amount = "25s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        /// <summary>
        /// Uses a theme named Hidden, which CardThemeLib creates on first request.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeLib.CardThemeLib.instance.CreateOrGetType("Hidden");
        public override string GetModName() => "BELTAVIK";
    }
}
