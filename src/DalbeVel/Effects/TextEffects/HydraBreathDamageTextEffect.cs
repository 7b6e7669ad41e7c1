/*
 * Shows a green "-N" damage number in a non-bold, smaller font. Awake switches the text mesh and
 * every outline to normal style once. Show takes an instance from TextEffectPool, and Deactivate
 * returns it there. Prewarm runs one instance out of sight so that the first real Show finds an
 * instance already created and used.
 */
using System;
using UnityEngine;

namespace DalbeVel.Effects
{
    public class HydraBreathDamageTextEffect : FloatingTextEffect
    {
        private string displayText = "-0";

        protected override string DisplayText => displayText;
        protected override Color MainColor => new Color(0.78f, 1f, 0.5f, 1f);
        protected override Color OutlineColor => new Color(0.01f, 0.09f, 0.01f, 1f);
        protected override Color EndColor => new Color(0.2f, 0.55f, 0.1f, 0f);
        protected override float FloatSpeed => 2f;
        protected override float Lifetime => 1.1f;
        protected override int FontSize => 42;
        protected override float CharacterSize => 0.11f;
        protected override float OutlineOffset => 0.009f;

        /// <summary>
        /// Runs after base.Awake so it changes the meshes the base has set up; the null checks skip
        /// any that are missing.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (textMesh != null) textMesh.fontStyle = FontStyle.Normal;
            if (outlineTexts != null)
            {
                for (int i = 0; i < outlineTexts.Length; i++)
                {
                    if (outlineTexts[i] != null) outlineTexts[i].fontStyle = FontStyle.Normal;
                }
            }
        }

        public void SetAmount(float amount)
        {
            // Mathf.RoundToInt rounds halves to even, so 2.5 shows "-2" and 3.5 shows "-4".
            displayText = string.Format("-{0}", Mathf.RoundToInt(amount));
        }

        public override void Activate(Vector3 position)
        {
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
                float noise = (1f - progress / 0.18f) * 0.08f;
                // Fully qualified because the System import also brings in a Random type.
                transform.position += new Vector3(
                    UnityEngine.Random.Range(-noise, noise),
                    UnityEngine.Random.Range(-noise, noise), 0);
            }
            else
            {
                // The pulse swings between 0.78 and 1.02 on the green channel only, which makes
                // the text flicker.
                float pulse = Mathf.Sin(timer * 22f) * 0.12f + 0.9f;
                Color color = textMesh.color;
                color.g *= pulse;
                textMesh.color = color;

                float wobble = Mathf.Sin(timer * 12f) * 0.07f * (1f - progress);
                transform.position += new Vector3(wobble, 0, 0);
            }
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            TextEffectPool<HydraBreathDamageTextEffect>.Return(this);
        }

        public static void Show(Vector3 position, float amount)
        {
            HydraBreathDamageTextEffect effect = TextEffectPool<HydraBreathDamageTextEffect>.Get();
            effect.SetAmount(amount);
            effect.Activate(position);
        }

        /// <summary>
        /// Activates a "-0" at y = -1000, off screen, so an instance is made and runs its lifetime
        /// once before any visible Show.
        /// </summary>
        public static void Prewarm()
        {
            HydraBreathDamageTextEffect effect = TextEffectPool<HydraBreathDamageTextEffect>.Get();
            effect.SetAmount(0f);
            effect.Activate(new Vector3(0f, -1000f, 0f));
        }
    }
}
