/*
 * Stackable Blood Pact card that grants one extra pick per copy, limited to Blood Pact sub-cards.
 * OnAddCard raises bloodPactPickStacks and registers a one-shot pick-start hook. When it fires,
 * BloodPactPick waits for picking and re-arms itself until the current picker is this player. It
 * then swaps the player's blacklist from BloodPactSubCards to NonBloodPactCards and restores it at
 * pick end. ExtraPicks drains the stacks, running one triggered pick, with its start and end
 * hooks, per stack.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib.GameModes;
using ModdingUtils;
using DalbeVel.Extensions;
using UnboundLib.Cards;
using UnboundLib;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class BloodPactOfferingCard : CustomCard
    {
        internal static CardInfo card = null;
        /// <summary>
        /// Player IDs flagged by OnReassignCard. The next OnAddCard for that ID removes the entry
        /// and returns early, so a reassignment adds no pick stack.
        /// </summary>
        private static readonly HashSet<int> reassigningPlayers = new HashSet<int>();

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // Only category is the Blood Pact class category, unlike the sub-cards in
            // BloodPactSubCards.
            cardInfo.categories = new CardCategory[] { DalbeVel.BloodPactClassCategory };

            // Health multiplier of 0.95 per copy; copies multiply, so two give 0.9025.
            statModifiers.health = 0.95f;

            card = cardInfo;
        }
        public override void Callback()
        {
            this.gameObject.GetOrAddComponent<ClassNameMono>().className = "Blood Pact";
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // HashSet.Remove returns true only if the ID was present, which consumes the reassign
            // flag in the same step.
            if (player != null && reassigningPlayers.Remove(player.playerID)) return;
            characterStats.GetAdditionalData().bloodPactPickStacks += 1;

            // The hook must return an enumerator, so it hands back an empty one and runs
            // BloodPactPick as a separate coroutine on the plugin instance.
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, gm =>
            {
                DalbeVel.instance.StartCoroutine(BloodPactPick(player));
                return new List<object>().GetEnumerator();
            });
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player != null)
                reassigningPlayers.Add(player.playerID);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected override string GetTitle() => "Blood Pact: Offering";

        protected override string GetDescription() => "Deepen the pact. Pick a Blood Pact card.";
        protected override GameObject GetCardArt() => Assets.BloodPactOfferingArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat {
                    positive = false,
                    stat = "Health",
                    amount = "-5%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                 }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";

        /// <summary>
        /// Blocks until a pick is in progress; if it is another player's turn, it re-registers for
        /// the next pick start and exits.
        /// </summary>
        public static IEnumerator BloodPactPick(Player player)
        {
            while (!CardChoice.instance.IsPicking) yield return null;

            if (CardChoice.instance.pickrID != player.playerID)
            {
                // Each re-arm waits for one more pick start, so the chain continues until this
                // player is the picker.
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, gm =>
                {
                    DalbeVel.instance.StartCoroutine(BloodPactPick(player));
                    return new List<object>().GetEnumerator();
                });
                yield break;
            }

            var blacklist = ModdingUtils.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).blacklistedCategories;
            // The swap happens only if sub-cards are currently blacklisted. For this pick the
            // player's blacklist then holds NonBloodPactCards in place of BloodPactSubCards.
            if (blacklist.Contains(DalbeVel.BloodPactSubCards))
            {
                blacklist.Add(DalbeVel.NonBloodPactCards);
                blacklist.Remove(DalbeVel.BloodPactSubCards);
            }

            // The restore is registered even when no swap occurred; EndBloodPactPick's own check
            // keeps it harmless.
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, _ => EndBloodPactPick(player));
        }

        public static IEnumerator EndBloodPactPick(Player player)
        {
            var blacklist = ModdingUtils.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).blacklistedCategories;
            // Restores the default blacklist only when sub-cards are not already in it, so
            // repeated calls change nothing.
            if (!blacklist.Contains(DalbeVel.BloodPactSubCards))
            {
                blacklist.Add(DalbeVel.BloodPactSubCards);
                blacklist.Remove(DalbeVel.NonBloodPactCards);
            }

            yield break;
        }

        internal static IEnumerator ExtraPicks()
        {
            // Snapshot of the player list, so players are served in list order even if the list
            // changes mid-iteration.
            var players = PlayerManager.instance.players.ToArray();
            foreach (Player player in players)
            {
                while (player.data.stats.GetAdditionalData().bloodPactPickStacks > 0)
                {
                    // Decremented before the pick, so the loop ends after exactly as many picks as
                    // stacks held at the start.
                    player.data.stats.GetAdditionalData().bloodPactPickStacks--;

                    // Triggering pick start fires any pending once-hooks, which is where
                    // BloodPactPick swaps the blacklist for this player.
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);

                    // Position of this player in the live list, used by the visuals; First throws
                    // if the player is no longer present.
                    var playerIndex = Enumerable.Range(0, PlayerManager.instance.players.Count)
                        .Where(i => PlayerManager.instance.players[i].playerID == player.playerID).First();
                    CardChoiceVisuals.instance.Show(playerIndex, true);
                    // Runs a one-card pick for this player only; the realtime waits put short
                    // pauses around the pick-end hook that restores the blacklist.
                    yield return CardChoice.instance.DoPick(1, player.playerID, PickerType.Player);

                    yield return new WaitForSecondsRealtime(.1f);

                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);

                    yield return new WaitForSecondsRealtime(.1f);
                }
            }
        }
    }
}
