/*
 * Grants an extra pick limited to the ElasticSubCards category. Adding the card raises the
 * player's elasticPickStacks and queues a one-time hook on the next pick start. ExtraPicks drains
 * each player's stacks by running pick start, one pick and pick end in turn. At that pick start,
 * ElasticPick swaps the player's blacklist so NonElasticCards are hidden and ElasticSubCards are
 * allowed. EndElasticPick, hooked to pick end, swaps it back.
 */
using ClassesManagerReborn.Util;
using HarmonyLib;
using ModdingUtils.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ElasticChargeCard : CustomCard
    {
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Marks the card as not reassignable through ModdingUtils' extra data and tags it with
            // the class category.
            cardInfo.GetAdditionalData().canBeReassigned = false;
            cardInfo.allowMultiple = true;
            cardInfo.categories = new CardCategory[] { DalbeVel.ElasticClassCategory };
            card = cardInfo;
        }
        public override void Callback()
        {
            gameObject.GetOrAddComponent<ClassNameMono>().className = "Elastic";
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(characterStats).elasticPickStacks += 1;
            // Each copy adds one stack and one hook. The hook must return an enumerator, so it
            // starts ElasticPick on the mod instance and returns an empty one, and the hook ends
            // without waiting.
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(ElasticPick(player)); return new List<object>().GetEnumerator(); });
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }
        protected override string GetTitle()
        {
            return "Elastic: Charge";
        }
        protected override string GetDescription()
        {
            return $"Pick an <color=#FFC94A>Elastic</color> sub-card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.ElasticChargeArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
        /// <summary>
        /// Waits until a pick is in progress and acts only if this player is the picker. Otherwise
        /// it re-registers for the next pick start, so it keeps waiting through other players'
        /// picks.
        /// </summary>
        public static IEnumerator ElasticPick(Player player)
        {
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            if (CardChoice.instance.pickrID == player.playerID)
            {
                List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
                // The swap runs only while ElasticSubCards is still blacklisted, so a repeat call
                // never adds NonElasticCards twice.
                if (blacklist.Contains(DalbeVel.ElasticSubCards))
                {
                    blacklist.Add(DalbeVel.NonElasticCards);
                    blacklist.Remove(DalbeVel.ElasticSubCards);
                }
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, (gm) => EndElasticPick(player));
            }
            else
            {
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(ElasticPick(player)); return new List<object>().GetEnumerator(); });
            }
        }
        /// <summary>
        /// Undoes ElasticPick's swap. The Contains check makes a second call do nothing.
        /// </summary>
        public static IEnumerator EndElasticPick(Player player)
        {
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (!blacklist.Contains(DalbeVel.ElasticSubCards))
            {
                blacklist.Add(DalbeVel.ElasticSubCards);
                blacklist.Remove(DalbeVel.NonElasticCards);
            }
            yield break;
        }
        /// <summary>
        /// Works over a snapshot of the player list. Each stack is removed before its pick, and
        /// triggering HookPlayerPickStart fires the one-time hooks queued by OnAddCard.
        /// </summary>
        internal static IEnumerator ExtraPicks()
        {
            Player[] players = PlayerManager.instance.players.ToArray();
            for (int index = 0; index < players.Length; index++)
            {
                Player player = players[index];
                while (global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).elasticPickStacks > 0)
                {
                    global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).elasticPickStacks -= 1;
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
                    // Looks up the player's index in the live list by playerID for Show. First
                    // throws if no player matches.
                    int playerIndex = Enumerable.Range(0, PlayerManager.instance.players.Count).Where(i => PlayerManager.instance.players[i].playerID == player.playerID).First();
                    CardChoiceVisuals.instance.Show(playerIndex, true);
                    yield return CardChoice.instance.DoPick(1, player.playerID, PickerType.Player);
                    // Real-time waits ignore the time scale.
                    yield return new WaitForSecondsRealtime(0.1f);
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
            yield break;
        }
    }
}
