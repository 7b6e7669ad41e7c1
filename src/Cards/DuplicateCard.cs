/*
 * A card that, once taken, gives its owner one more copy of a random stackable card they already
 * hold. OnAddCard starts a coroutine that filters the player's current cards and picks one.
 * Offline, the pick is applied directly. Online, it is broadcast by RPC so every client runs
 * GiveCard with the same card object name. GiveCard resolves the player and card and adds the copy
 * without picking again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using ModdingUtils.Extensions;
using ModdingUtils.Utils;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class DuplicateCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            cardInfo.GetAdditionalData().canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Only the host or an offline game makes the pick, so the random choice happens once
            // rather than differently on each client.
            if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
            {
                Unbound.Instance.StartCoroutine(GiveDuplicatedCard(player));
            }
        }

        private IEnumerator GiveDuplicatedCard(Player player)
        {
            yield return null;

            CardCategory[] excluded = new CardCategory[]
            {
                CustomCardCategories.instance.CardCategory("NoRandom"),
            };

            // Skips null entries and Duplicate itself, matched by name, so it never copies itself.
            // It also skips cards whose original definition (sourceCard when set) forbids
            // multiples or carries the NoRandom category.
            List<CardInfo> candidates = player.data.currentCards
                .Where(c => c != null
                         && c.cardName != "Duplicate"
                         && (c.sourceCard ?? c).allowMultiple
                         && !((c.sourceCard ?? c).categories.Intersect(excluded).Any()))
                .ToList();

            // With no candidates, the card grants nothing.
            if (candidates.Count == 0)
                yield break;

            // The integer Range excludes its maximum, so three candidates give index 0, 1 or 2.
            CardInfo picked = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            CardInfo source = picked.sourceCard ?? picked;

            // The object name is sent rather than the CardInfo, because GiveCard looks the card up
            // again by that name on each side.
            if (PhotonNetwork.OfflineMode)
                GiveCard(player.playerID, source.name);
            else
                NetworkingManager.RPC(typeof(DuplicateCard), nameof(RPCA_GiveCard),
                    player.playerID, source.name);
        }

        [UnboundRPC]
        public static void RPCA_GiveCard(int playerID, string cardObjectName)
        {
            GiveCard(playerID, cardObjectName);
        }

        private static void GiveCard(int playerID, string cardObjectName)
        {
            Player target = PlayerManager.instance.players.Find(p => p.playerID == playerID);
            // An unknown player id is ignored without a warning.
            if (target == null) return;

            CardInfo cardToGive = ModdingUtils.Utils.Cards.instance.GetCardWithObjectName(cardObjectName);
            if (cardToGive == null)
            {
                DalbeVel.LogWarning($"[Duplicate] Card not found by object name: '{cardObjectName}'");
                return;
            }

            ModdingUtils.Utils.Cards.instance.AddCardToPlayer(target, cardToGive, false, "", 0, 0, true);
            ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(target, cardToGive);
        }

        /// <summary>
        /// Left empty, so removing Duplicate does not take back the copy it granted.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        protected override string GetTitle() => "Duplicate";
        protected override string GetDescription() => "Duplicates a <color=#7CFF7A>random stackable card</color> from your deck.";
        protected override GameObject GetCardArt() => Assets.DuplicateArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "BELTAVIK";
    }
}
