/*
 * Defines the health variant of the second Necronomicon stage: a health multiplier of 1.25 on the
 * stat modifiers matches the +25% HP line.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_II_b : NecronomiconSecondStageBase
    {
        protected override string Title => "Necronomicon II: Flesh";
        protected override CardInfoStat StageStat => Positive("HP", "+25%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.health = 1.25f;
    }
}
