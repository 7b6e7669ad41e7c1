/*
 * Defines the block variant of the final Necronomicon stage: a block cdMultiplier of 0.6 is shown
 * as -40% block cooldown, one minus 0.6.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_III_e : NecronomiconFinalStageBase
    {
        protected override string Title => "Necronomicon III: Ward";
        protected override CardInfoStat StageStat => Positive("Block Cooldown", "-40%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => block.cdMultiplier = 0.6f;
    }
}
