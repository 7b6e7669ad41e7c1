using UnityEngine;

namespace DalbeVel.Effects
{
    public class ReviveTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "I'll be back!";
        protected override Color MainColor => new Color(1f, 1f, 1f, 1f);
        protected override Color OutlineColor => new Color(0.7f, 0.85f, 1f, 1f);

        protected override void ApplyExtraEffects(float progress)
        {
            // The same factor, from 0.8 to 1.0, dims all three channels together, so the
            // brightness pulses without changing the hue.
            float pulse = Mathf.Sin(timer * 15f) * 0.1f + 0.9f;
            Color color = textMesh.color;
            color.r *= pulse;
            color.g *= pulse;
            color.b *= pulse;
            textMesh.color = color;
            float wobble = Mathf.Sin(timer * 12f) * 0.08f * (1f - progress);
            transform.position += new Vector3(wobble, 0, 0);
        }
    }
}
