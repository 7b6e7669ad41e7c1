/*
 * Defines the health variant of the final Necronomicon stage: a health multiplier of 1.4 on the
 * stat modifiers gives the +40% HP line.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_III_b : NecronomiconFinalStageBase
    {
        protected override string Title => "Necronomicon III: Flesh";
        protected override CardInfoStat StageStat => Positive("HP", "+40%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.health = 1.4f;
    }
}
