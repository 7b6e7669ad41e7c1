/*
 * Refunds part of the damage a player deals to themselves or a teammate by healing (1 -
 * multiplier) of the hit's magnitude. Multiplier 1 refunds nothing and 0 refunds the whole hit. A
 * hit that would take health to zero or below is healed at once. Other hits are healed two frames
 * later, and only if the target's data and health handler still exist then.
 */
using DalbeVel;
using ModdingUtils.RoundsEffects;
using UnboundLib;
using UnityEngine;

namespace DalbeVel.MonoBehaviours
{
    public class FriendlyBulletsDealtDamageEffect : HitEffect
    {
        public float multiplier = 1f;

        public override void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null)
        {
            var damager = GetComponent<Player>();
            // Both the attacking Player component and the damaged player are required. Self-damage
            // also needs damagedPlayer, because the heal targets it.
            if (damager == null || damagedPlayer == null)
            {
                return;
            }

            if (selfDamage || damagedPlayer.teamID == damager.teamID)
            {
                // Computed once and captured, so the delayed heal uses the same amount.
                float healAmount = damage.magnitude * (1f - multiplier);

                if (damagedPlayer.data.health - damage.magnitude <= 0)
                {
                    damagedPlayer.data.healthHandler.Heal(healAmount);
                }
                else
                {
                    var targetPlayer = damagedPlayer;
                    Unbound.Instance.ExecuteAfterFrames(2,
                        () =>
                        {
                            if (targetPlayer != null && targetPlayer.data != null && targetPlayer.data.healthHandler != null)
                            {
                                targetPlayer.data.healthHandler.Heal(healAmount);
                            }
                        }
                    );
                }
            }
        }
    }
}
