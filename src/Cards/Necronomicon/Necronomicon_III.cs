/*
 * Defines the damage variant of the final Necronomicon stage: a gun damage multiplier of 1.4 gives
 * the +40% shown, next to the base's extra life.
 */
namespace DalbeVel.Cards
{
    public class Necronomicon_III : NecronomiconFinalStageBase
    {
        protected override string Title => "Necronomicon III: Power";
        protected override CardInfoStat StageStat => Positive("Damage", "+40%");
        protected override void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block) => gun.damage = 1.4f;
    }
}
