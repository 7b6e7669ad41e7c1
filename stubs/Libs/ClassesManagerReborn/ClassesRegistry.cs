// Replacement for ClassesManagerReborn: ClassesRegistry, which card belongs to which class and what a player needs to take it.
using System.Collections.Generic;

namespace ClassesManagerReborn
{
    public static class ClassesRegistry
    {
        private sealed class ClassCard
        {
            public CardInfo card;
            public CardType type;
            public CardInfo requirement;
        }

        private static readonly Dictionary<CardInfo, ClassCard> registered = new Dictionary<CardInfo, ClassCard>();

        // An Entry starts a class; a Card may only be taken by a player who holds requirement.
        public static void Register(CardInfo card, CardType type, CardInfo requirement = null)
        {
            if (card == null)
            {
                return;
            }
            registered[card] = new ClassCard { card = card, type = type, requirement = requirement };
        }

        // The picking rule the manager adds to ModdingUtils' checks.
        internal static bool PlayerMayTake(Player player, CardInfo card)
        {
            CardInfo source = card.sourceCard != null ? card.sourceCard : card;
            if (!registered.TryGetValue(source, out ClassCard entry) || entry.type == CardType.Entry || entry.requirement == null)
            {
                return true;
            }
            foreach (CardInfo held in player.data.currentCards)
            {
                if (held == null)
                {
                    continue;
                }
                CardInfo heldSource = held.sourceCard != null ? held.sourceCard : held;
                if (heldSource == entry.requirement || heldSource.cardName == entry.requirement.cardName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
