// Replacement for UnboundLib: CardManager, every card the game knows (the game's own and the mods' built ones).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnboundLib.Utils
{
    // One registered card: the mod it comes from (category) and whether it may be drawn.
    public class Card
    {
        public string category;
        public bool enabled;
        public CardInfo cardInfo;

        public Card(string category, bool enabled, CardInfo cardInfo)
        {
            this.category = category;
            this.enabled = enabled;
            this.cardInfo = cardInfo;
        }
    }

    public static class CardManager
    {
        // Keyed by the card object's name.
        public static Dictionary<string, Card> cards = new Dictionary<string, Card>();

        // The cards that can be drawn and those that cannot (the mod reads both by reflection).
        private static ObservableCollection<CardInfo> activeCards = new ObservableCollection<CardInfo>();
        private static List<CardInfo> inactiveCards = new List<CardInfo>();

        // Raised after a card is registered (the other replacements in this assembly listen).
        internal static event Action<CardInfo> CardRegistered;

        internal static void Register(CardInfo cardInfo, string modName, bool enabled)
        {
            AddGameCards();
            cards[cardInfo.gameObject.name] = new Card(modName, enabled, cardInfo);
            if (enabled)
            {
                activeCards.Add(cardInfo);
                if (CardChoice.instance != null)
                {
                    List<CardInfo> pool = new List<CardInfo>(CardChoice.instance.cards);
                    pool.Add(cardInfo);
                    CardChoice.instance.cards = pool.ToArray();
                }
            }
            else
            {
                inactiveCards.Add(cardInfo);
            }
            CardRegistered?.Invoke(cardInfo);
        }

        // Every known card, drawable or not.
        internal static IEnumerable<CardInfo> AllCards()
        {
            AddGameCards();
            foreach (CardInfo c in activeCards)
            {
                yield return c;
            }
            foreach (CardInfo c in inactiveCards)
            {
                yield return c;
            }
        }

        // The game's own cards (those in CardChoice's pool that no mod built) are registered too, as "Vanilla";
        // cards the engine destroyed are forgotten.
        private static void AddGameCards()
        {
            Prune();
            if (CardChoice.instance == null || CardChoice.instance.cards == null)
            {
                return;
            }
            foreach (CardInfo c in CardChoice.instance.cards)
            {
                if (c != null && !activeCards.Contains(c) && !inactiveCards.Contains(c))
                {
                    activeCards.Add(c);
                    cards[c.gameObject.name] = new Card("Vanilla", true, c);
                }
            }
        }

        private static void Prune()
        {
            for (int i = activeCards.Count - 1; i >= 0; i--)
            {
                if (activeCards[i] == null)
                {
                    activeCards.RemoveAt(i);
                }
            }
            inactiveCards.RemoveAll(c => c == null);
            List<string> gone = new List<string>();
            foreach (KeyValuePair<string, Card> entry in cards)
            {
                if (entry.Value.cardInfo == null)
                {
                    gone.Add(entry.Key);
                }
            }
            foreach (string key in gone)
            {
                cards.Remove(key);
            }
        }
    }
}
