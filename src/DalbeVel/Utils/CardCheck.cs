/*
 * Counts a player's cards by name, either all of them or only those whose CardManager category is
 * in AllowedModInitials. To find a card's category, the code looks up the source card's name when
 * there is one, scans CardManager.cards for the first entry with that name, and compares that
 * entry's category by exact, case-sensitive match.
 */
using UnityEngine;
using UnboundLib.Utils;

namespace DalbeVel
{
    internal class CardCheck : MonoBehaviour
    {
        /// <summary>
        /// These are compared with == against a card's CardManager category, so a category with
        /// different casing or extra text does not match.
        /// </summary>
        public static readonly string[] AllowedModInitials = { "BELTAVIK", "GARRALOR", "IS", "DRON" };

        public static int Amount(Player player, string cardName)
        {
            // A missing player, player data or card list counts as zero instead of throwing, and
            // null entries in the list are skipped.
            if (player == null || player.data == null || player.data.currentCards == null)
                return 0;

            var cards = player.data.currentCards;
            int count = 0;
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                if (cards[i] != null && cards[i].cardName == cardName)
                    count++;
            }
            return count;
        }

        public static int AmountFromAllowedMods(Player player, string cardName)
        {
            if (player == null || player.data == null || player.data.currentCards == null)
                return 0;

            var cards = player.data.currentCards;
            int count = 0;
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                CardInfo card = cards[i];
                if (card != null && card.cardName == cardName && IsFromAllowedMod(card))
                    count++;
            }
            return count;
        }

        public static bool HasCardFromAllowedMods(Player player, string cardName)
        {
            return AmountFromAllowedMods(player, cardName) > 0;
        }

        public static bool IsFromAllowedMod(CardInfo card)
        {
            if (card == null) return false;
            string modName = GetCardModName(card);
            if (string.IsNullOrEmpty(modName)) return false;

            for (int i = 0; i < AllowedModInitials.Length; i++)
            {
                if (modName == AllowedModInitials[i])
                    return true;
            }
            return false;
        }

        private static string GetCardModName(CardInfo card)
        {
            if (card == null) return null;

            string lookupName = card.cardName;
            
            // For cloned cards, sourceCard contains the original card name
            if (card.sourceCard != null)
            {
                lookupName = card.sourceCard.cardName;
            }

            // Search through CardManager.cards dictionary to find which mod contains this card
            try
            {
                // The first entry with a matching cardInfo name wins, so if two categories hold a
                // card of the same name, the result depends on the dictionary's enumeration order.
                foreach (var kvp in CardManager.cards)
                {
                    if (kvp.Value.cardInfo != null && kvp.Value.cardInfo.cardName == lookupName)
                    {
                        return kvp.Value.category;
                    }
                }
            }
            catch { }

            // Both a failed scan and a missing name give null, which IsFromAllowedMod treats as
            // not allowed.
            return null;
        }
    }
}
