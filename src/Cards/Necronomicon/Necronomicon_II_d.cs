/*
 * Defines the movement variant of the second Necronomicon stage: a movementSpeed multiplier of
 * 1.25 on the stat modifiers gives the +25% line.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_II_d : NecronomiconSecondStageBase
    {
        protected override string Title => "Necronomicon II: Shadow";
        protected override CardInfoStat StageStat => Positive("Movement Speed", "+25%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => statModifiers.movementSpeed = 1.25f;
    }
}
