/*
 * Shows a green "+N" number. Show takes an instance from TextEffectPool, sets the amount and
 * activates it, and Deactivate hands it back to the same pool after the base cleanup.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class HealTextEffect : FloatingTextEffect
    {
        private string displayText = "+0";

        protected override string DisplayText => displayText;
        protected override Color MainColor => new Color(0.25f, 1f, 0.35f, 1f);
        protected override Color OutlineColor => new Color(0f, 0.25f, 0.05f, 1f);
        protected override Color EndColor => new Color(0.1f, 0.6f, 0.15f, 0f);
        protected override float FloatSpeed => 2f;
        protected override float Lifetime => 1.1f;
        protected override int FontSize => 42;
        protected override float CharacterSize => 0.13f;

        public void SetAmount(float amount)
        {
            // Rounds to the nearest integer, so 12.4 shows "+12". A negative amount keeps its
            // minus sign after the plus, as in "+-5".
            displayText = string.Format("+{0}", Mathf.RoundToInt(amount));
        }

        public override void Activate(Vector3 position)
        {
            // The text is copied into the mesh and its outlines before base.Activate, so SetAmount
            // must come first, as Show does.
            if (textMesh != null) textMesh.text = displayText;
            if (outlineTexts != null)
            {
                for (int i = 0; i < outlineTexts.Length; i++)
                    if (outlineTexts[i] != null) outlineTexts[i].text = displayText;
            }
            base.Activate(position);
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            // Returned only after base.Deactivate, so the instance goes back to the pool already
            // reset by the base.
            TextEffectPool<HealTextEffect>.Return(this);
        }

        public static void Show(Vector3 position, float amount)
        {
            HealTextEffect effect = TextEffectPool<HealTextEffect>.Get();
            effect.SetAmount(amount);
            effect.Activate(position);
        }
    }
}
