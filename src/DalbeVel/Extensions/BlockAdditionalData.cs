/*
 * Attaches extra per-Block data (the discombobulate range and duration, and the time of the last
 * successful block) to game Block instances through a ConditionalWeakTable. An entry lives as long
 * as its Block does, and it is created with the constructor defaults on first lookup.
 */
using System;
using System.Runtime.CompilerServices;

namespace DalbeVel.Extensions
{
    [Serializable]
    public class BlockAdditionalData
    {
        public BlockAdditionalData()
        {
            discombobulateRange = 0f;
            discombobulateDuration = 0f;
            timeOfLastSuccessfulBlock = -100f;
        }
        public float discombobulateRange;
        public float discombobulateDuration;
        public float timeOfLastSuccessfulBlock;
    }

    public static class BlockExtension
    {
        public static readonly ConditionalWeakTable<Block, BlockAdditionalData> data =
            new ConditionalWeakTable<Block, BlockAdditionalData>();
        /// <summary>
        /// On the first call for a block, this creates a BlockAdditionalData with its constructor
        /// defaults, and later calls return that same object.
        /// </summary>
        public static BlockAdditionalData GetAdditionalData(this Block block)
        {
            return data.GetOrCreateValue(block);
        }
        /// <summary>
        /// ConditionalWeakTable.Add throws if the block already has an entry, and the catch
        /// discards that, so an existing entry is kept and the new value is dropped.
        /// </summary>
        public static void AddData(this Block block, BlockAdditionalData value)
        {
            try
            {
                data.Add(block, value);
            }
            catch (Exception) { }
        }
    }
}
