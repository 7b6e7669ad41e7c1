// Replacement for ClassesManagerReborn: CardType, a card's place in its class.
namespace ClassesManagerReborn
{
    public enum CardType
    {
        // The card that starts the class; anyone may take it.
        Entry,
        // A card of the class; only a player holding the card it requires may take it.
        Card
    }
}
