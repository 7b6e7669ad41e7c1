// Replacement for ModdingUtils: the additional data of CharacterStatModifiers (the player's blacklisted card categories).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ModdingUtils.Extensions
{
    public class CharacterStatModifiersAdditionalData
    {
        // Cards with any of these categories are never offered to the player.
        public List<CardCategory> blacklistedCategories = new List<CardCategory>();
    }

    public static class CharacterStatModifiersExtension
    {
        private static readonly ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData> data =
            new ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData>();

        public static CharacterStatModifiersAdditionalData GetAdditionalData(this CharacterStatModifiers characterStats)
        {
            return data.GetOrCreateValue(characterStats);
        }
    }
}
