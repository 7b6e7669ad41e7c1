/*
 * Shows fixed "Run it back. Boom" text in red and orange, with a strong shake at first and then a
 * flickering red channel. It keeps the base class's scale and movement.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class PhoenixSurgeTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "Run it back. Boom";
        protected override Color MainColor => new Color(1f, 0.2f, 0.1f, 1f);
        protected override Color OutlineColor => new Color(0.4f, 0.05f, 0f, 1f);
        protected override Color EndColor => new Color(1f, 0.5f, 0f, 0f);
        protected override float Lifetime => 1.6f;
        protected override int FontSize => 44;

        protected override void ApplyExtraEffects(float progress)
        {
            if (progress < 0.15f)
            {
                // The jitter range starts at 0.12 and falls to 0 by 15% of the lifetime, shorter
                // and stronger than in the sibling effects.
                float noise = (1f - progress / 0.15f) * 0.12f;
                transform.position += new Vector3(
                    Random.Range(-noise, noise),
                    Random.Range(-noise, noise), 0);
            }
            else
            {
                // The pulse runs from 0.7 to 1.0 and scales only red, so the text flickers toward
                // its orange end color.
                float pulse = Mathf.Sin(timer * 20f) * 0.15f + 0.85f;
                Color color = textMesh.color;
                color.r *= pulse;
                textMesh.color = color;
            }
        }
    }
}
