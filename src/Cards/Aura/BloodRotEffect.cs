using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Blood Rot debuff on the dealer: each hit it deals on another takes drain (the shares of its Blood Rot cards, added up)
    /// of that damage from its own health, directly rather than through Heal.
    /// </summary>
    public class BloodRotEffect : DealtDamageEffect
    {
        public float drain;

        public override void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null)
        {
            CharacterData data = GetComponent<CharacterData>();
            if (selfDamage || data.dead)
            {
                return;
            }
            data.health = Mathf.Max(0f, data.health - damage.magnitude * drain);
        }

        /// <summary>
        /// Player.FullReset wipes what the cards gave; the cards still held add their drain again when they are applied anew.
        /// </summary>
        public void ResetAfterFullReset()
        {
            drain = 0f;
        }
    }
}
