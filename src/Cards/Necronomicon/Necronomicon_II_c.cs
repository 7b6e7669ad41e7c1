/*
 * Defines the fire-rate variant of the second Necronomicon stage: an attackSpeed of 0.75 is shown
 * as +25% attack speed, one minus 0.75.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_II_c : NecronomiconSecondStageBase
    {
        protected override string Title => "Necronomicon II: Haste";
        protected override CardInfoStat StageStat => Positive("Attack Speed", "+25%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.attackSpeed = 0.75f;
    }
}
