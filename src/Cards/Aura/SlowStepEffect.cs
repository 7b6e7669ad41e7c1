using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Slow Step debuff on the victim: each Slow Step card held multiplies its movement speed down,
    /// and the change is taken back exactly when the cards go.
    /// </summary>
    public class SlowStepEffect : MonoBehaviour
    {
        private CharacterData data;
        // One entry per Slow Step card held: the movement speed factor that card sets.
        private readonly List<float> factors = new List<float>();
        // The factor this effect has put on data.stats.movementSpeed right now.
        private float applied = 1f;

        public void AddSlow(CharacterData characterData, float factor)
        {
            data = characterData;
            factors.Add(factor);
            Apply();
        }

        public void RemoveSlow(float factor)
        {
            factors.Remove(factor);
            Apply();
        }

        /// <summary>
        /// Player.FullReset has put movement speed back to its base, taking this effect's change with it:
        /// forget it, so nothing is restored twice; the cards still held slow the player again when they are applied anew.
        /// </summary>
        public void ResetAfterFullReset(CharacterData characterData)
        {
            data = characterData;
            factors.Clear();
            applied = 1f;
        }

        private void Apply()
        {
            if (data == null || data.stats == null)
            {
                return;
            }
            float target = 1f;
            for (int i = 0; i < factors.Count; i++)
            {
                target *= factors[i];
            }
            if (Mathf.Approximately(target, applied))
            {
                return;
            }
            data.stats.movementSpeed = data.stats.movementSpeed / applied * target;
            applied = target;
        }

        private void OnDestroy()
        {
            factors.Clear();
            Apply();
        }
    }
}
