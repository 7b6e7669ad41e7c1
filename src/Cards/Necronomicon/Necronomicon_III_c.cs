/*
 * Defines the fire-rate variant of the final Necronomicon stage: an attackSpeed of 0.6 is shown as
 * +40% attack speed, one minus 0.6.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_III_c : NecronomiconFinalStageBase
    {
        protected override string Title => "Necronomicon III: Haste";
        protected override CardInfoStat StageStat => Positive("Attack Speed", "+40%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.attackSpeed = 0.6f;
    }
}
