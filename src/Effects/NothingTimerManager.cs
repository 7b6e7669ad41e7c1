/*
 * Keeps per-player state, keyed by playerID, for turning Nothing cards into other hidden cards,
 * and carries out those conversions. Each Nothing card is tracked by a start time in a first-in,
 * first-out list: IsNewNothingCard compares a Nothing count against that list's length and
 * RegisterTimer appends a time. The three Transform entry points go ahead only on the owning
 * client or offline, then run their Internal step directly offline or through an RPC online. The
 * Internal step finds the player and cards and starts a coroutine that calls ModdingUtils
 * ReplaceCard, and flags mark a conversion in progress and the span of each ReplaceCard call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using Photon.Pun;
using HarmonyLib;
using ModdingUtils.Utils;

namespace DalbeVel.Effects
{
    public static class NothingTimerManager
    {
        public const float TRANSFORMATION_TIME = 600f;

        /// <summary>
        /// Mutable per-player record; every accessor below goes through GetOrCreatePlayerData,
        /// which creates one on first use, so lookups never return null.
        /// </summary>
        private class PlayerTimerData
        {
            /// <summary>
            /// Time.time values in the order the timers were registered; index 0 is the oldest, and
            /// RemoveOldestTimer takes from there.
            /// </summary>
            public List<float> timerStartTimes = new List<float>();
            public bool hasItBecomesAll = false;
            public bool isTransforming = false;
            public bool isInReplaceOperation = false;
        }

        /// <summary>
        /// Static and shared by all callers; an entry persists until ClearAll, which is the only
        /// method here that removes entries.
        /// </summary>
        private static Dictionary<int, PlayerTimerData> playerData = new Dictionary<int, PlayerTimerData>();

        private static PlayerTimerData GetOrCreatePlayerData(int playerID)
        {
            if (!playerData.ContainsKey(playerID))
            {
                playerData[playerID] = new PlayerTimerData();
            }
            return playerData[playerID];
        }

        public static bool IsNewNothingCard(Player player, int currentNothingCount)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            // A Nothing count larger than the number of recorded timers means at least one Nothing
            // card has no timer yet; for example, 3 cards with 2 timers returns true, while equal
            // or smaller counts return false.
            bool isNew = currentNothingCount > data.timerStartTimes.Count;
            
            
            return isNew;
        }

        public static void RegisterTimer(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            data.timerStartTimes.Add(Time.time);
        }

        public static float GetOldestTimerElapsed(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            if (data.timerStartTimes.Count == 0)
            {
                // -1 signals that no timer exists, distinguishing it from a real elapsed time,
                // which is zero or more.
                return -1f;
            }
            // Example: a timer registered at Time.time 100 and read at 250 gives 150 seconds.
            return Time.time - data.timerStartTimes[0];
        }

        public static void RemoveOldestTimer(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            if (data.timerStartTimes.Count > 0)
            {
                data.timerStartTimes.RemoveAt(0);
            }
        }

        public static int GetTimerCount(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            return data.timerStartTimes.Count;
        }

        public static bool HasItBecomesAll(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            return data.hasItBecomesAll;
        }

        public static void SetHasItBecomesAll(Player player, bool value)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            data.hasItBecomesAll = value;
        }

        public static bool IsTransforming(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            return data.isTransforming;
        }

        public static void SetIsTransforming(Player player, bool value)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            data.isTransforming = value;
        }

        public static bool IsInReplaceOperation(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            return data.isInReplaceOperation;
        }

        public static void SetIsInReplaceOperation(Player player, bool value)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            data.isInReplaceOperation = value;
        }

        public static void ClearAllTimers(Player player)
        {
            var data = GetOrCreatePlayerData(player.playerID);
            // Drops every timer and clears isTransforming, but leaves hasItBecomesAll and
            // isInReplaceOperation as they were.
            data.timerStartTimes.Clear();
            data.isTransforming = false;
        }

        public static void ClearAll()
        {
            playerData.Clear();
        }

        private static CardInfo FindHiddenCard(string cardName)
        {
            if (DalbeVel.hiddenCards == null || DalbeVel.hiddenCards.Count == 0)
            {
                return null;
            }

            
            var card = DalbeVel.hiddenCards.Find(c => c.cardName == cardName);
            if (card != null) return card;

            
            // Fallback when no exact match exists: the first hidden card whose name ends with the
            // requested text, so a request for "All" can match any hidden name ending in those
            // letters.
            card = DalbeVel.hiddenCards.Find(c => c.cardName.EndsWith(cardName));
            if (card != null) return card;

            return null;
        }

        public static void TransformOldestNothing(Player player, string targetCardName)
        {

            // A second request while one conversion is in flight is dropped rather than queued.
            if (IsTransforming(player))
            {
                return;
            }

            bool isLocalPlayer = PhotonNetwork.OfflineMode;
            // A null PhotonView leaves isLocalPlayer false when online, so such a player is not
            // converted from this client.
            if (!isLocalPlayer && player.data.view != null)
            {
                isLocalPlayer = player.data.view.IsMine;
            }

            if (!isLocalPlayer)
            {
                return;
            }

            // Set before dispatch, then cleared by the coroutine once ReplaceCard finishes or by
            // the Internal step when a lookup fails.
            SetIsTransforming(player, true);

            if (PhotonNetwork.OfflineMode)
            {
                TransformOldestNothingInternal(player.playerID, targetCardName);
            }
            else
            {
                NetworkingManager.RPC(typeof(NothingTimerManager), nameof(RPCA_TransformOldestNothing), 
                    player.playerID, targetCardName);
            }
        }

        [UnboundRPC]
        public static void RPCA_TransformOldestNothing(int playerID, string targetCardName)
        {
            TransformOldestNothingInternal(playerID, targetCardName);
        }

        private static void TransformOldestNothingInternal(int playerID, string targetCardName)
        {

            var player = PlayerManager.instance.players.Find(p => p.playerID == playerID);
            if (player == null)
            {
                return;
            }

            // The oldest timer is removed before the card lookups, so it is used up even when no
            // Nothing card or target card is found.
            RemoveOldestTimer(player);

            CardInfo nothingCard = null;
            // The first Nothing in currentCards serves as the card to match; SelectionType.Oldest
            // tells ReplaceCard which copy to swap when the player holds several.
            foreach (var card in player.data.currentCards)
            {
                if (card.cardName == "Nothing")
                {
                    nothingCard = card;
                    break;
                }
            }

            if (nothingCard == null)
            {
                SetIsTransforming(player, false);
                return;
            }

            var targetCard = FindHiddenCard(targetCardName);
            if (targetCard == null)
            {
                SetIsTransforming(player, false);
                return;
            }

            Unbound.Instance.StartCoroutine(TransformOldestNothingCoroutine(player, nothingCard, targetCard));
        }

        private static IEnumerator TransformOldestNothingCoroutine(Player player, CardInfo nothingCard, CardInfo targetCard)
        {
            // isInReplaceOperation is true exactly while this coroutine waits on ReplaceCard.
            SetIsInReplaceOperation(player, true);
            yield return ModdingUtils.Utils.Cards.instance.ReplaceCard(player, nothingCard, targetCard, "", 0f, 0f, ModdingUtils.Utils.Cards.SelectionType.Oldest, true);
            SetIsInReplaceOperation(player, false);
            

            SetIsTransforming(player, false);
            CardBarUtils.instance.ShowAtEndOfPhase(player, targetCard);
        }

        public static void TransformAllNothingsToAll(Player player)
        {
            bool isLocalPlayer = PhotonNetwork.OfflineMode;
            if (!isLocalPlayer && player.data.view != null)
            {
                isLocalPlayer = player.data.view.IsMine;
            }

            if (!isLocalPlayer)
            {
                return;
            }

            // The number of recorded timers, not the number of Nothing cards, sets how many
            // conversions are attempted; with none recorded, no conversion is started.
            int count = GetTimerCount(player);
            if (count == 0)
            {
                return;
            }

            if (PhotonNetwork.OfflineMode)
            {
                TransformAllNothingsToAllInternal(player.playerID, count);
            }
            else
            {
                NetworkingManager.RPC(typeof(NothingTimerManager), nameof(RPCA_TransformAllNothingsToAll), 
                    player.playerID, count);
            }
        }

        [UnboundRPC]
        public static void RPCA_TransformAllNothingsToAll(int playerID, int count)
        {
            TransformAllNothingsToAllInternal(playerID, count);
        }

        private static void TransformAllNothingsToAllInternal(int playerID, int count)
        {

            var player = PlayerManager.instance.players.Find(p => p.playerID == playerID);
            if (player == null)
            {
                return;
            }

            // All timers are cleared before the All card is looked up, so they are gone even if
            // that lookup returns null.
            ClearAllTimers(player);

            var allCard = FindHiddenCard("All");
            if (allCard == null)
            {
                return;
            }

            Unbound.Instance.StartCoroutine(TransformAllNothingsSequential(player, allCard, count));
        }

        private static IEnumerator TransformAllNothingsSequential(Player player, CardInfo targetCard, int count)
        {
            SetIsInReplaceOperation(player, true);
            
            // Each pass finds a fresh Nothing because the previous ReplaceCard has replaced one;
            // the loop ends early when none remain, so a count of 5 with 3 Nothing cards performs
            // 3 replacements.
            for (int i = 0; i < count; i++)
            {
                CardInfo nothingCard = null;
                foreach (var card in player.data.currentCards)
                {
                    if (card.cardName == "Nothing")
                    {
                        nothingCard = card;
                        break;
                    }
                }

                if (nothingCard == null)
                {
                    break;
                }

                yield return ModdingUtils.Utils.Cards.instance.ReplaceCard(player, nothingCard, targetCard, "", 0f, 0f, ModdingUtils.Utils.Cards.SelectionType.Oldest, true);
                
                
                // A 0.1-second pause separates consecutive replacements.
                yield return new WaitForSeconds(0.1f);
            }

            SetIsInReplaceOperation(player, false);
            // The card is shown once for the whole batch rather than once per replaced card.
            CardBarUtils.instance.ShowAtEndOfPhase(player, targetCard);
        }

        /// <summary>
        /// Converts a single Nothing to All without touching the timers or the isTransforming
        /// guard, so it is not blocked by a TransformOldestNothing in progress.
        /// </summary>
        public static void TransformImmediatelyToAll(Player player)
        {
            bool isLocalPlayer = PhotonNetwork.OfflineMode;
            if (!isLocalPlayer && player.data.view != null)
            {
                isLocalPlayer = player.data.view.IsMine;
            }

            if (!isLocalPlayer)
            {
                return;
            }

            if (PhotonNetwork.OfflineMode)
            {
                TransformImmediatelyToAllInternal(player.playerID);
            }
            else
            {
                NetworkingManager.RPC(typeof(NothingTimerManager), nameof(RPCA_TransformImmediatelyToAll), 
                    player.playerID);
            }
        }

        [UnboundRPC]
        public static void RPCA_TransformImmediatelyToAll(int playerID)
        {
            TransformImmediatelyToAllInternal(playerID);
        }

        private static void TransformImmediatelyToAllInternal(int playerID)
        {

            var player = PlayerManager.instance.players.Find(p => p.playerID == playerID);
            if (player == null) return;

            var targetCard = FindHiddenCard("All");
            if (targetCard == null)
            {
                return;
            }

            // The search for a Nothing card runs 0.2 seconds after this call rather than
            // immediately; finding none ends the operation without effect.
            ExtensionMethods.ExecuteAfterSeconds(Unbound.Instance, 0.2f, () =>
            {
                CardInfo nothingCard = null;
                foreach (var card in player.data.currentCards)
                {
                    if (card.cardName == "Nothing")
                    {
                        nothingCard = card;
                        break;
                    }
                }

                if (nothingCard == null)
                {
                    return;
                }
                
                Unbound.Instance.StartCoroutine(TransformImmediatelyCoroutine(player, nothingCard, targetCard));
            });
        }

        private static IEnumerator TransformImmediatelyCoroutine(Player player, CardInfo nothingCard, CardInfo targetCard)
        {
            SetIsInReplaceOperation(player, true);
            // Uses SelectionType.Newest, unlike the Oldest used by the timer-driven paths, so the
            // most recently gained copy is the one replaced.
            yield return ModdingUtils.Utils.Cards.instance.ReplaceCard(player, nothingCard, targetCard, "", 0f, 0f, ModdingUtils.Utils.Cards.SelectionType.Newest, true);
            SetIsInReplaceOperation(player, false);
            CardBarUtils.instance.ShowAtEndOfPhase(player, targetCard);
        }
    }
}
