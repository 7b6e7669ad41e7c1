/*
 * Attaches two flags to each CardInfo through a ConditionalWeakTable: whether the card is random
 * and whether it is a class-blacklist card. The data lives only as long as the card object, and
 * both flags start false on first lookup.
 */
using System;
using System.Runtime.CompilerServices;

namespace DalbeVel.Extensions
{
    [Serializable]
    public class CardInfoAdditionalData
    {
        public CardInfoAdditionalData()
        {
            isRandom = false;
            isClassBlacklistCard = false;
        }
        public bool isRandom;
        public bool isClassBlacklistCard;
    }

    public static class CardInfoExtension
    {
        // This is used to add data to the object
        public static readonly ConditionalWeakTable<CardInfo, CardInfoAdditionalData> data =
            new ConditionalWeakTable<CardInfo, CardInfoAdditionalData>();
        /// <summary>
        /// The first call for a card creates a fresh entry with both flags false, and every later
        /// call returns that same instance.
        /// </summary>
        public static CardInfoAdditionalData GetAdditionalData(this CardInfo cardInfo)
        {
            return data.GetOrCreateValue(cardInfo);
        }
        /// <summary>
        /// If the card already has an entry, Add throws, the exception is ignored and the original
        /// entry stays in place.
        /// </summary>
        public static void AddData(this CardInfo cardInfo, CardInfoAdditionalData value)
        {
            try
            {
                data.Add(cardInfo, value);
            }
            catch (Exception) { }
        }
    }
}
