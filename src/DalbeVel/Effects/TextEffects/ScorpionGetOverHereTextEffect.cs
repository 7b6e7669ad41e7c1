/*
 * Shows fixed yellow "Get over here!" text with its own pop, settle, pulse and shrink scale curve,
 * an early shake and a later fading wobble.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class ScorpionGetOverHereTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "Get over here!";
        protected override Color MainColor => new Color(1f, 0.82f, 0.08f, 1f);
        protected override Color OutlineColor => new Color(0.02f, 0.018f, 0.01f, 1f);
        protected override Color EndColor => new Color(1f, 0.45f, 0f, 0f);
        protected override float Lifetime => 1.35f;
        protected override float FloatSpeed => 2.1f;
        protected override int FontSize => 46;
        protected override float CharacterSize => 0.14f;
        protected override float OutlineOffset => 0.02f;
        protected override float InitialScale => 0.2f;
        protected override float MaxRotation => 8f;

        protected override void UpdateScale(float progress)
        {
            float scale;
            // The scale goes 0.2 to 1.75 in the first 8%, settles to 1.3 by 16%, pulses ±0.04
            // until 70%, then shrinks to 0.85. With the 1.35 s lifetime, the pop lasts about 0.11
            // s.
            if (progress < 0.08f)
            {
                float t = progress / 0.08f;
                scale = 0.2f + t * 1.55f;
            }
            else if (progress < 0.16f)
            {
                float t = (progress - 0.08f) / 0.08f;
                scale = 1.75f - t * 0.45f;
            }
            else if (progress < 0.7f)
            {
                scale = 1.3f + Mathf.Sin(timer * 18f) * 0.04f;
            }
            else
            {
                float t = (progress - 0.7f) / 0.3f;
                scale = 1.3f - t * 0.45f;
            }
            transform.localScale = Vector3.one * scale;
        }

        protected override void ApplyExtraEffects(float progress)
        {
            if (progress < 0.16f)
            {
                // The jitter range falls from 0.08 to 0 over the first 16%; the wobble in the
                // other branch takes over after that.
                float noise = (1f - progress / 0.16f) * 0.08f;
                transform.position += new Vector3(
                    Random.Range(-noise, noise),
                    Random.Range(-noise, noise), 0);
            }
            else
            {
                // The sway size falls with 1 - progress; for example, at progress 0.5 it is at
                // most 0.04.
                float wobble = Mathf.Sin(timer * 13f) * 0.08f * (1f - progress);
                transform.position += new Vector3(wobble, 0, 0);
            }
        }
    }
}
