/*
 * Shows a red "-N" damage number. Show takes an instance from TextEffectPool, sets the amount and
 * activates it. After an early random shake, the text sways sideways.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class LifeBetDamageTextEffect : FloatingTextEffect
    {
        private string displayText = "-0";

        protected override string DisplayText => displayText;
        protected override Color MainColor => new Color(1f, 0.08f, 0.08f, 1f);
        protected override Color OutlineColor => new Color(0.18f, 0f, 0f, 1f);
        protected override Color EndColor => new Color(0.55f, 0f, 0f, 0f);
        protected override float FloatSpeed => 2f;
        protected override float Lifetime => 1.1f;
        protected override int FontSize => 42;
        protected override float CharacterSize => 0.13f;

        public void SetAmount(float amount)
        {
            // Rounds with Mathf.RoundToInt, so 12.4 shows "-12"; the minus sign is added by the
            // format, not by the value.
            displayText = string.Format("-{0}", Mathf.RoundToInt(amount));
        }

        public override void Activate(Vector3 position)
        {
            // The text must be set before base.Activate, so SetAmount has to be called first, as
            // Show does.
            if (textMesh != null) textMesh.text = displayText;
            if (outlineTexts != null)
            {
                for (int i = 0; i < outlineTexts.Length; i++)
                    if (outlineTexts[i] != null) outlineTexts[i].text = displayText;
            }
            base.Activate(position);
        }

        protected override void ApplyExtraEffects(float progress)
        {
            if (progress < 0.18f)
            {
                // The jitter range falls from 0.08 to 0 across the first 18% of the lifetime.
                float noise = (1f - progress / 0.18f) * 0.08f;
                transform.position += new Vector3(
                    Random.Range(-noise, noise),
                    Random.Range(-noise, noise), 0);
            }
            else
            {
                // The sway size is multiplied by 1 - progress, so it reaches zero at the end.
                float wobble = Mathf.Sin(timer * 12f) * 0.07f * (1f - progress);
                transform.position += new Vector3(wobble, 0, 0);
            }
        }

        public static void Show(Vector3 position, float amount)
        {
            LifeBetDamageTextEffect effect = TextEffectPool<LifeBetDamageTextEffect>.Get();
            effect.SetAmount(amount);
            effect.Activate(position);
        }
    }
}
