/*
 * When a player hits themselves or a teammate, this heals back (1 - multiplier) of the hit's
 * magnitude. The heal is applied at once if health minus the hit is zero or below, and two frames
 * later otherwise. For example, multiplier 0.25 and a 40-damage hit heal 30.
 */
using UnboundLib;

namespace DalbeVel.RoundsEffects
{
    public class FriendlyFireEffect : DealtDamageEffect
    {
        public float multiplier = 1f;

        public override void DealtDamage(UnityEngine.Vector2 damage, bool selfDamage, Player damagedPlayer = null)
        {
            if (selfDamage || damagedPlayer != null && damagedPlayer.teamID == gameObject.GetComponent<Player>().teamID)
            {
                if (damagedPlayer.data.health - damage.magnitude <= 0)
                    damagedPlayer.data.healthHandler.Heal(damage.magnitude * (1f - multiplier));
                else
                    Unbound.Instance.ExecuteAfterFrames(2,
                                () => damagedPlayer.data.healthHandler.Heal(damage.magnitude * (1f - multiplier))
                    );
            }
        }
    }
}
