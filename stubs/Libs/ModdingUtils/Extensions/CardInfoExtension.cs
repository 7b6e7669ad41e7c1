// Replacement for ModdingUtils: the additional data of CardInfo (canBeReassigned).
using System.Runtime.CompilerServices;

namespace ModdingUtils.Extensions
{
    public class CardInfoAdditionalData
    {
        // False: when the player's cards are re-applied (a card was removed), this card's stats are not applied
        // again and its OnAddCard does not run; only its OnReassignCard does.
        public bool canBeReassigned = true;
    }

    public static class CardInfoExtension
    {
        private static readonly ConditionalWeakTable<CardInfo, CardInfoAdditionalData> data =
            new ConditionalWeakTable<CardInfo, CardInfoAdditionalData>();

        public static CardInfoAdditionalData GetAdditionalData(this CardInfo cardInfo)
        {
            return data.GetOrCreateValue(cardInfo);
        }
    }
}
