/*
 * Defines the damage variant of the second Necronomicon stage: a gun damage multiplier of 1.25
 * matches the +25% stat line.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_II : NecronomiconSecondStageBase
    {
        protected override string Title => "Necronomicon II: Power";
        protected override CardInfoStat StageStat => Positive("Damage", "+25%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.damage = 1.25f;
    }
}
