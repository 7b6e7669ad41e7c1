// Replacement for ModdingUtils: RoundsEffects.HitEffect, a component on a player that acts when that player deals damage.
namespace ModdingUtils.RoundsEffects
{
    // The game calls DealtDamage on the damaging player's DealtDamageEffect components, this one among them.
    public abstract class HitEffect : DealtDamageEffect
    {
    }
}
