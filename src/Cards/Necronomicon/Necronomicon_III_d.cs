/*
 * Defines the movement variant of the final Necronomicon stage: a movementSpeed multiplier of 1.4
 * on the stat modifiers gives the +40% line.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_III_d : NecronomiconFinalStageBase
    {
        protected override string Title => "Necronomicon III: Shadow";
        protected override CardInfoStat StageStat => Positive("Movement Speed", "+40%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.movementSpeed = 1.4f;
    }
}
