/*
 * Defines the block variant of the second Necronomicon stage: a block cdMultiplier of 0.75 is
 * shown as -25% block cooldown, one minus 0.75.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_II_e : NecronomiconSecondStageBase
    {
        protected override string Title => "Necronomicon II: Ward";
        protected override CardInfoStat StageStat => Positive("Block Cooldown", "-25%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => block.cdMultiplier = 0.75f;
    }
}
