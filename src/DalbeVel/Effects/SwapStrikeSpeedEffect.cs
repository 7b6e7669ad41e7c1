/*
 * Doubles projectile speed while the owner's SwapStrikeMono is charged, then removes itself when
 * the charge ends or the mono is gone. Lives are set to int.MaxValue, and OnStart applies the
 * modifier itself.
 */
using UnityEngine;
using ModdingUtils.MonoBehaviours;

namespace DalbeVel.Effects
{
    public class SwapStrikeSpeedEffect : ReversibleEffect
    {
        private SwapStrikeMono mono;

        public override void OnAwake()
        {
            this.SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;

            mono = GetComponent<SwapStrikeMono>();

            gunStatModifier.projectileSpeed_mult = 2.0f;
            this.ApplyModifiers();
        }

        public override void OnUpdate()
        {
            if (mono == null || !mono.IsCharged)
            {
                // Modifiers are cleared before Destroy. OnOnDestroy checks modifiersActive again,
                // so the clearing is not repeated.
                if (modifiersActive) this.ClearModifiers(true);
                Destroy(this);
            }
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) this.ClearModifiers(true);
        }
    }
}
