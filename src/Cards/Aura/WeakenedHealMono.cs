using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Weakened debuff on the victim: each Weakened card held cuts the healing it receives.
    /// HealEffectPatch multiplies every heal by GetHealMultiplier() while GetWeight() is above 0.
    /// </summary>
    public class WeakenedHealMono : MonoBehaviour
    {
        // One entry per Weakened card held: the share of healing that card takes away.
        private readonly List<float> reductions = new List<float>();

        public void AddWeakness(float reduction)
        {
            reductions.Add(Mathf.Clamp01(reduction));
        }

        public void RemoveWeakness(float reduction)
        {
            reductions.Remove(Mathf.Clamp01(reduction));
        }

        public float GetWeight()
        {
            float weight = 0f;
            for (int i = 0; i < reductions.Count; i++)
            {
                weight += reductions[i];
            }
            return weight;
        }

        public float GetHealMultiplier()
        {
            float multiplier = 1f;
            for (int i = 0; i < reductions.Count; i++)
            {
                multiplier *= 1f - reductions[i];
            }
            return multiplier;
        }

        /// <summary>
        /// Player.FullReset wipes what the cards gave; the cards still held add their weakness again when they are applied anew.
        /// </summary>
        public void ResetAfterFullReset()
        {
            reductions.Clear();
        }
    }
}
