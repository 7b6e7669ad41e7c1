/*
 * Shows fixed purple "HEX REBOUND!" text. UpdateScale replaces the base growth with a pop, settle,
 * pulse and shrink curve. ApplyExtraEffects adds an early random shake, then a red pulse, a blue
 * boost and a sideways wobble.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class HexReboundTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "HEX REBOUND!";
        protected override Color MainColor => new Color(0.78f, 0.24f, 1f, 1f);
        protected override Color OutlineColor => new Color(0.08f, 0f, 0.16f, 1f);
        protected override Color EndColor => new Color(0.35f, 0f, 0.7f, 0f);
        protected override float Lifetime => 1.35f;
        protected override float FloatSpeed => 2f;
        protected override int FontSize => 46;
        protected override float CharacterSize => 0.135f;
        protected override float OutlineOffset => 0.02f;
        protected override float InitialScale => 0.18f;
        protected override float MaxRotation => 8f;

        protected override void UpdateScale(float progress)
        {
            float scale;
            // The scale goes 0.18 to 1.78 in the first 8%, settles to 1.33 by 16%, pulses ±0.05
            // until 70%, then shrinks to 0.88 at the end.
            if (progress < 0.08f)
            {
                float t = progress / 0.08f;
                scale = 0.18f + t * 1.6f;
            }
            else if (progress < 0.16f)
            {
                float t = (progress - 0.08f) / 0.08f;
                scale = 1.78f - t * 0.45f;
            }
            else if (progress < 0.7f)
            {
                scale = 1.33f + Mathf.Sin(timer * 17f) * 0.05f;
            }
            else
            {
                float t = (progress - 0.7f) / 0.3f;
                scale = 1.33f - t * 0.45f;
            }

            transform.localScale = Vector3.one * scale;
        }

        protected override void ApplyExtraEffects(float progress)
        {
            if (progress < 0.18f)
            {
                // The shake range falls from 0.1 to 0 across the first 18% of the lifetime.
                float noise = (1f - progress / 0.18f) * 0.1f;
                transform.position += new Vector3(
                    Random.Range(-noise, noise),
                    Random.Range(-noise, noise), 0);
            }
            else
            {
                // The pulse swings between 0.78 and 1.02 and scales only red. Blue is multiplied
                // by 1.05, and together they tint the text's current color toward violet.
                float pulse = Mathf.Sin(timer * 18f) * 0.12f + 0.9f;
                Color color = textMesh.color;
                color.r *= pulse;
                color.b *= 1.05f;
                textMesh.color = color;

                // The wobble size is scaled by 1 - progress, so the sway dies out by the end.
                float wobble = Mathf.Sin(timer * 10f) * 0.08f * (1f - progress);
                transform.position += new Vector3(wobble, 0, 0);
            }
        }
    }
}
