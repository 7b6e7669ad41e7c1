/*
 * Keeps extra per-player stat state next to each CharacterStatModifiers in a ConditionalWeakTable:
 * piercing damage, a shuffle count, a pending one-cut count, and one pick-stack counter for each
 * of several cards. Every field starts at zero. The ResetStats prefix patch clears the first three
 * fields, so they last only until stats are reset, while the pick-stack counters are not touched
 * by that patch.
 */
using System;
using System.Runtime.CompilerServices;

namespace DalbeVel.Extensions
{
    [Serializable]
    public class CharacterStatModifiersAdditionalData
    {
        public CharacterStatModifiersAdditionalData()
        {
            piercingDamage = 0;
            shuffles = 0;
            oneCutPending = 0;
            calibrateStacks = 0;
            elasticPickStacks = 0;
            bloodPactPickStacks = 0;
            dominionPickStacks = 0;
            immunizePickStacks = 0;
            balancePickStacks = 0;
        }
        public float piercingDamage;
        public int shuffles;
        public int oneCutPending;

        /// <summary>
        /// These counters are not cleared by the ResetStats prefix in this document, so they carry
        /// over across stat resets.
        /// </summary>
        public int calibrateStacks;
        public int elasticPickStacks;
        public int bloodPactPickStacks;
        public int dominionPickStacks;
        public int immunizePickStacks;
        public int balancePickStacks;
    }

    public static class CharacterStatModifiersExtension
    {
        public static readonly ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData> data =
            new ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData>();
        /// <summary>
        /// Lazily creates the entry with every counter at zero, so callers can read or increment
        /// fields without checking for null first.
        /// </summary>
        public static CharacterStatModifiersAdditionalData GetAdditionalData(this CharacterStatModifiers characterstats)
        {
            return data.GetOrCreateValue(characterstats);
        }
        /// <summary>
        /// An entry that already exists wins: the duplicate-key exception from Add is swallowed and
        /// the passed value is discarded.
        /// </summary>
        public static void AddData(this CharacterStatModifiers characterstats, CharacterStatModifiersAdditionalData value)
        {
            try
            {
                data.Add(characterstats, value);
            }
            catch (Exception) { }
        }
    }
}
