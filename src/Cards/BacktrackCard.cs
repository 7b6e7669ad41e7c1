/*
 * Keeps one BacktrackMono per player and counts each copy of this card as a stack on it. Adding a
 * copy creates the component or adds a stack, then RollbackHelper decides whether Rollback may now
 * be offered. Removing a copy drops a stack, destroys the component once none remain, and tells
 * RollbackHelper whether that was the last one. In both paths the helper is called after the
 * component has changed, so it sees the new state.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class BacktrackCard : CustomCard
    {
        public static CardInfo cardInfoSelf;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Lets a player hold several copies, each of which becomes one more stack on the same
            // component.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            BacktrackMono backtrack = player.gameObject.GetComponent<BacktrackMono>();
            if (backtrack == null)
            {
                backtrack = player.gameObject.AddComponent<BacktrackMono>();
                // A new component has its count set straight to 1, so the first copy is counted
                // without AddStack.
                backtrack.stackCount = 1;
            }
            else
            {
                backtrack.AddStack();
            }

            // Backtrack is on the player now: Rollback may be offered.
            RollbackHelper.CheckUnlockRollback(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Starts true so that, when no component is found, RollbackHelper is still told the
            // last stack is gone.
            bool isLastStack = true;
            BacktrackMono backtrack = player.gameObject.GetComponent<BacktrackMono>();
            if (backtrack != null)
            {
                backtrack.RemoveStack();
                // Uses <= 0 so a count that has fallen below zero still gets the component
                // removed.
                isLastStack = backtrack.stackCount <= 0;
                if (isLastStack)
                {
                    UnityEngine.Object.Destroy(backtrack);
                }
            }

            RollbackHelper.CheckLockRollbackOnStackRemove(player, isLastStack);
        }

        protected override string GetTitle() => "Backtrack";
        protected override string GetDescription() => "Block to return to where you were 3s ago. Each extra stack lowers the cooldown by 1s (min 5s).";
        protected override GameObject GetCardArt() => Assets.BacktrackArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                positive = false,
                stat = "Ability Cooldown",
                amount = "10s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "BELTAVIK";
    }
}
