// Replacement for ModdingUtils: Utils.Cards, giving cards to players and taking them away, and the hidden cards.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ModdingUtils.Extensions;
using ModdingUtils.MonoBehaviours;
using UnboundLib.Cards;
using UnboundLib.Extensions;
using UnboundLib.Utils;
using UnityEngine;

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();

        // Which copy is meant of a card the player holds several of.
        public enum SelectionType
        {
            Oldest,
            Newest
        }

        private readonly List<CardInfo> hiddenCards = new List<CardInfo>();
        private readonly List<Func<Player, CardInfo, bool>> validations = new List<Func<Player, CardInfo, bool>>();

        // Cards recorded as hidden, so they can be found and given by name; what keeps a card out of the pool is its
        // CustomCard.GetEnabled() returning false.
        public ReadOnlyCollection<CardInfo> HiddenCards
        {
            get { return hiddenCards.AsReadOnly(); }
        }

        public void AddHiddenCard(CardInfo card)
        {
            if (card != null && !hiddenCards.Contains(card))
            {
                hiddenCards.Add(card);
            }
        }

        // Another library's rule for which cards a player may be offered (ClassesManagerReborn adds its class rule).
        internal void AddCardValidationFunction(Func<Player, CardInfo, bool> function)
        {
            validations.Add(function);
        }

        // The card whose object has that name (CardInfo.name), among every card known.
        public CardInfo GetCardWithObjectName(string name)
        {
            foreach (CardInfo card in CardManager.AllCards())
            {
                if (card != null && card.gameObject.name == name)
                {
                    return card;
                }
            }
            foreach (CardInfo card in hiddenCards)
            {
                if (card != null && card.gameObject.name == name)
                {
                    return card;
                }
            }
            return null;
        }

        // May the player be offered the card: none of its categories blacklisted for the player, not a second copy
        // of a card that does not allow multiples, and every other library's rule.
        public bool PlayerIsAllowedCard(Player player, CardInfo card)
        {
            if (card == null || player == null)
            {
                return false;
            }
            CardInfo source = card.sourceCard != null ? card.sourceCard : card;
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (source.categories != null)
            {
                foreach (CardCategory category in source.categories)
                {
                    if (blacklist.Contains(category))
                    {
                        return false;
                    }
                }
            }
            if (!source.allowMultiple)
            {
                foreach (CardInfo held in player.data.currentCards)
                {
                    if (held != null && SameCard(held, source))
                    {
                        return false;
                    }
                }
            }
            foreach (Func<Player, CardInfo, bool> validation in validations)
            {
                if (!validation(player, card))
                {
                    return false;
                }
            }
            return true;
        }

        // Gives the card to the player: the card's OnAddCard (UnboundLib calls it before the game's ApplyStats, so
        // what it sets on the player's stats is taken in by them), then its stats through the game's ApplyCardStats,
        // then the card into the player's cards (it is not among them during either step).
        // reassign: the card is given back after the player's cards were reset (a card was removed or replaced);
        // it gets OnReassignCard before OnAddCard, and a card that cannot be reassigned gets its stats, its place
        // among the player's cards and OnReassignCard only. A card given while the player's cards wait to be
        // re-applied (see RemoveCardFromPlayer) joins them: it is among the player's cards now and given with them.
        public void AddCardToPlayer(Player player, CardInfo card, bool reassign = false, string twoLetterCode = "", float forceDisplay = 0f, float forceDisplayDelay = 0f, bool addToCardBar = true)
        {
            if (player == null || card == null)
            {
                return;
            }
            Reassignment change = PendingFor(player);
            if (!reassign && change != null)
            {
                change.cards.Add(card);
                change.isNew.Add(true);
                player.data.currentCards.Add(card);
                return;
            }
            CustomCard custom = card.GetComponent<CustomCard>();
            PlayerParts parts = new PlayerParts(player);
            if (reassign && !card.GetAdditionalData().canBeReassigned)
            {
                ApplyStats(player, card);
                player.data.currentCards.Add(card);
                if (custom != null)
                {
                    parts.Call(custom.OnReassignCard);
                }
            }
            else
            {
                if (custom != null)
                {
                    if (reassign)
                    {
                        parts.Call(custom.OnReassignCard);
                    }
                    parts.Call(custom.OnAddCard);
                }
                ApplyStats(player, card);
                player.data.currentCards.Add(card);
                // A replace or removal that OnAddCard started re-applies the cards it saw: this card joins them.
                Reassignment started = reassign ? null : PendingFor(player);
                if (started != null)
                {
                    started.cards.Add(card);
                    started.isNew.Add(false);
                }
            }
            if (addToCardBar)
            {
                CardBarUtils.instance.AddToCardBar(player, card);
            }
        }

        // Replaces one copy (the oldest or the newest) of cardToReplace that the player holds by cardToAdd, in the
        // same place among the player's cards; ends when the player's cards are re-applied (see RemoveCardFromPlayer).
        public IEnumerator ReplaceCard(Player player, CardInfo cardToReplace, CardInfo cardToAdd, string twoLetterCode = "", float forceDisplay = 0f, float forceDisplayDelay = 0f, SelectionType selectType = SelectionType.Newest, bool editCardBar = true)
        {
            Reassignment change = Change(player, cardToReplace, selectType, editCardBar, cardToAdd);
            while (change != null && !change.done && change.host != null)
            {
                yield return null;
            }
        }

        // Takes one copy (the oldest or the newest) of the card from the player. The player's cards list changes at
        // once, and every card the player held gets OnRemoveCard now. Once what those destroyed is gone (two frames
        // later), the player's stats are reset and its cards given again in order (reassigned, see AddCardToPlayer).
        // More changes to the same player until then join the same re-application.
        public void RemoveCardFromPlayer(Player player, CardInfo card, SelectionType selectType = SelectionType.Newest, bool editCardBar = true)
        {
            Change(player, card, selectType, editCardBar, null);
        }

        private sealed class Reassignment
        {
            public readonly List<CardInfo> cards = new List<CardInfo>();
            public readonly List<bool> isNew = new List<bool>();
            public bool editCardBar;
            public bool done;
            public UnboundLib.Unbound host;
        }

        private readonly Dictionary<Player, Reassignment> pending = new Dictionary<Player, Reassignment>();

        // Replaces (replacement not null) or removes the chosen copies of card; null when the player holds none.
        private Reassignment Change(Player player, CardInfo card, SelectionType selectType, bool editCardBar, CardInfo replacement)
        {
            if (player == null || card == null)
            {
                return null;
            }
            Reassignment change = PendingFor(player);
            List<int> chosen = Select(change != null ? change.cards : player.data.currentCards, card, selectType);
            if (chosen.Count == 0)
            {
                return change;
            }
            if (change == null)
            {
                change = new Reassignment { editCardBar = editCardBar };
                List<CardInfo> held = new List<CardInfo>(player.data.currentCards);
                PlayerParts parts = new PlayerParts(player);
                for (int i = held.Count - 1; i >= 0; i--)
                {
                    CustomCard custom = held[i] != null ? held[i].GetComponent<CustomCard>() : null;
                    if (custom != null)
                    {
                        parts.Call(custom.OnRemoveCard);
                    }
                }
                change.cards.AddRange(held);
                foreach (CardInfo unused in held)
                {
                    change.isNew.Add(false);
                }
                pending[player] = change;
                change.host = UnboundLib.Unbound.Instance;
                change.host.StartCoroutine(ReapplyNextFrame(player, change));
            }
            for (int k = chosen.Count - 1; k >= 0; k--)
            {
                int index = chosen[k];
                if (replacement != null)
                {
                    change.cards[index] = replacement;
                    change.isNew[index] = true;
                }
                else
                {
                    change.cards.RemoveAt(index);
                    change.isNew.RemoveAt(index);
                }
            }
            player.data.currentCards.Clear();
            player.data.currentCards.AddRange(change.cards);
            return change;
        }

        // The re-application waiting for the player; one whose coroutine the engine destroyed is dropped.
        private Reassignment PendingFor(Player player)
        {
            if (!pending.TryGetValue(player, out Reassignment change))
            {
                return null;
            }
            if (change.host == null)
            {
                pending.Remove(player);
                return null;
            }
            return change;
        }

        private IEnumerator ReapplyNextFrame(Player player, Reassignment change)
        {
            // Destroy waits for the end of the frame: what OnRemoveCard destroyed is gone after the end of this
            // frame, or of the next one when the change came between two frames; so this waits two frames.
            yield return null;
            yield return null;
            pending.Remove(player);
            if (player != null)
            {
                Reapply(player, change.cards, change.isNew, change.editCardBar);
            }
            change.done = true;
        }

        private void Reapply(Player player, List<CardInfo> cards, List<bool> isNew, bool editCardBar)
        {
            float healthShare = player.data.maxHealth > 0f ? player.data.health / player.data.maxHealth : 1f;
            bool dead = player.data.dead;
            int remainingRespawns = player.data.stats.remainingRespawns;
            // The effects' changes come off before the reset and go on again after it, so they stay exact.
            List<ReversibleEffect> effects = new List<ReversibleEffect>();
            foreach (ReversibleEffect effect in player.GetComponents<ReversibleEffect>())
            {
                if (effect.modifiersActive)
                {
                    effect.ClearModifiers(false);
                    effects.Add(effect);
                }
            }
            ResetStats(player);
            player.data.currentCards.Clear();
            if (editCardBar)
            {
                CardBarUtils.instance.ClearCardBar(player);
            }
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i] != null)
                {
                    AddCardToPlayer(player, cards[i], !isNew[i], "", 0f, 0f, editCardBar);
                }
            }
            player.data.stats.remainingRespawns = Mathf.Min(remainingRespawns, player.data.stats.respawns);
            if (!dead)
            {
                player.data.health = Mathf.Max(1f, healthShare * player.data.maxHealth);
            }
            foreach (ReversibleEffect effect in effects)
            {
                if (effect != null)
                {
                    effect.ApplyModifiers();
                }
            }
        }

        private static List<int> Select(List<CardInfo> held, CardInfo card, SelectionType selectType)
        {
            List<int> matches = new List<int>();
            for (int i = 0; i < held.Count; i++)
            {
                if (held[i] != null && SameCard(held[i], card))
                {
                    matches.Add(i);
                }
            }
            if (matches.Count <= 1)
            {
                return matches;
            }
            int chosen = selectType == SelectionType.Oldest ? matches[0] : matches[matches.Count - 1];
            return new List<int> { chosen };
        }

        private static bool SameCard(CardInfo a, CardInfo b)
        {
            CardInfo sa = a.sourceCard != null ? a.sourceCard : a;
            CardInfo sb = b.sourceCard != null ? b.sourceCard : b;
            return sa == sb || sa.cardName == sb.cardName;
        }

        // ---- the game's side ----

        private static void ApplyStats(Player player, CardInfo card)
        {
            ApplyCardStats stats = card.GetComponent<ApplyCardStats>();
            if (stats != null)
            {
                stats.ApplyStats(player);
            }
        }

        // The player's stats, gun, magazine and block back to their base values (the cards stay).
        private static void ResetStats(Player player)
        {
            player.data.stats.ResetStats();
            Gun gun = player.data.GetGun();
            if (gun != null)
            {
                gun.ResetStats();
            }
            if (player.data.block != null)
            {
                player.data.block.ResetStats();
            }
        }

        // The player's parts that a card's OnAddCard, OnRemoveCard and OnReassignCard receive.
        private sealed class PlayerParts
        {
            private readonly Player player;
            private readonly Gun gun;
            private readonly GunAmmo gunAmmo;
            private readonly CharacterData data;
            private readonly HealthHandler health;
            private readonly Gravity gravity;
            private readonly Block block;
            private readonly CharacterStatModifiers stats;

            public PlayerParts(Player player)
            {
                this.player = player;
                data = player.data;
                gun = data.GetGun();
                gunAmmo = gun.GetGunAmmo();
                health = data.healthHandler;
                gravity = player.GetComponent<Gravity>();
                block = data.block;
                stats = data.stats;
            }

            public void Call(Action<Player, Gun, GunAmmo, CharacterData, HealthHandler, Gravity, Block, CharacterStatModifiers> hook)
            {
                try
                {
                    hook(player, gun, gunAmmo, data, health, gravity, block, stats);
                }
                catch (Exception e)
                {
                    Debug.LogError("[ModdingUtils] " + hook.Method.DeclaringType.Name + "." + hook.Method.Name + " threw: " + e);
                }
            }
        }
    }
}
