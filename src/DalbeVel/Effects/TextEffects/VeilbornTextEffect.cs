/*
 * Shows fixed pale cyan "Not today, Death." text with a violet outline. It has its own pop,
 * settle, pulse and shrink scale curve. A color pulse, a sideways wobble and a small vertical
 * shake all fade with progress, and a short random jitter comes at the start.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class VeilbornTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "Not today, Death.";
        protected override Color MainColor => new Color(0.8f, 1f, 1f, 1f);
        protected override Color OutlineColor => new Color(0.16f, 0.02f, 0.32f, 1f);
        protected override Color EndColor => new Color(0.35f, 0.05f, 0.75f, 0f);
        protected override float Lifetime => 1.55f;
        protected override float FloatSpeed => 2.15f;
        protected override int FontSize => 42;
        protected override float CharacterSize => 0.13f;
        protected override float OutlineOffset => 0.02f;
        protected override float InitialScale => 0.2f;
        protected override float MaxRotation => 7f;

        protected override void UpdateScale(float progress)
        {
            // The scale goes 0.2 to 1.75 in the first 8%, settles to 1.33 by 16%, pulses ±0.04
            // until 68%, then shrinks to 0.86 at the end.
            float scale;

            if (progress < 0.08f)
            {
                float t = progress / 0.08f;
                scale = 0.2f + t * 1.55f;
            }
            else if (progress < 0.16f)
            {
                float t = (progress - 0.08f) / 0.08f;
                scale = 1.75f - t * 0.42f;
            }
            else if (progress < 0.68f)
            {
                scale = 1.28f + Mathf.Sin(timer * 16f) * 0.04f;
            }
            else
            {
                float t = (progress - 0.68f) / 0.32f;
                scale = 1.28f - t * 0.42f;
            }

            transform.localScale = Vector3.one * scale;
        }

        protected override void ApplyExtraEffects(float progress)
        {
            // The red pulse swings between 0.76 and 1.04. Green drifts from a 1.08 boost to a 0.95
            // cut over the lifetime, and blue is always raised by 12%.
            float pulse = Mathf.Sin(timer * 18f) * 0.14f + 0.9f;
            Color color = textMesh.color;
            color.r *= pulse;
            color.g *= Mathf.Lerp(1.08f, 0.95f, progress);
            color.b *= 1.12f;
            textMesh.color = color;

            float wobble = Mathf.Sin(timer * 9f) * 0.09f * (1f - progress);
            // A fast, small vertical shake is added on top of the slower horizontal wobble; both
            // shrink with 1 - progress.
            float stillShake = Mathf.Sin(timer * 23f) * 0.025f * (1f - progress);
            transform.position += new Vector3(wobble, stillShake, 0);

            if (progress < 0.12f)
            {
                // The jitter applies only in the first 12%, with its range falling from 0.045 to
                // 0, added after the wobble.
                float noise = (1f - progress / 0.12f) * 0.045f;
                transform.position += new Vector3(
                    Random.Range(-noise, noise),
                    Random.Range(-noise, noise), 0);
            }
        }
    }
}
