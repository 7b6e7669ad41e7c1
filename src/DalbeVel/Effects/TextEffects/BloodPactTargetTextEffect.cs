/*
 * Shows floating "Kill <name>!" text in a chosen color, optionally pinned above a target
 * transform. SetTargetName must run before Activate, because Activate copies displayText into the
 * text mesh and its outlines. Activate(Transform, Vector3) stores the target and offset, and then
 * UpdatePosition re-anchors to the target every frame instead of the fixed start point. Deactivate
 * clears the target and returns the instance to its pool.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class BloodPactTargetTextEffect : FloatingTextEffect
    {
        private string displayText = "Kill enemy!";
        private Color mainColor = new Color(1f, 0.08f, 0.08f, 1f);
        private Color outlineColor = new Color(0.12f, 0f, 0f, 1f);
        private Color endColor = new Color(0.55f, 0f, 0f, 0f);
        /// <summary>
        /// When this is null, the text rises from the fixed startPosition instead of following
        /// anything.
        /// </summary>
        private Transform followTarget;
        private Vector3 followOffset = new Vector3(0f, 1.25f, 0f);

        protected override string DisplayText => displayText;
        protected override Color MainColor => mainColor;
        protected override Color OutlineColor => outlineColor;
        protected override Color EndColor => endColor;
        protected override float Lifetime => 2f;
        protected override float FloatSpeed => 1.8f;
        protected override int FontSize => 42;
        protected override float CharacterSize => 0.13f;
        protected override float OutlineOffset => 0.02f;
        protected override float InitialScale => 0.2f;
        protected override float MaxRotation => 7f;

        public void SetTargetName(string targetName, Color markColor)
        {
            if (string.IsNullOrEmpty(targetName))
                targetName = "enemy";

            displayText = "Kill " + targetName + "!";
            // Forces full opacity so a transparent mark color still shows at full strength.
            markColor.a = 1f;
            mainColor = markColor;
            // The outline is the mark color at 18% brightness; for example, pure red (1,0,0) gives
            // (0.18,0,0).
            outlineColor = new Color(markColor.r * 0.18f, markColor.g * 0.18f, markColor.b * 0.18f, 1f);
            endColor = new Color(markColor.r * 0.55f, markColor.g * 0.55f, markColor.b * 0.55f, 0f);
        }

        public void Activate(Transform target, Vector3 offset)
        {
            followTarget = target;
            followOffset = offset;

            // With no target, the offset is used as the world position itself.
            Vector3 position = target != null ? target.position + offset : offset;
            Activate(position);
        }

        public override void Activate(Vector3 position)
        {
            // The text fields are filled here, before base.Activate, so the text that shows is
            // whatever SetTargetName last set.
            if (textMesh != null) textMesh.text = displayText;
            if (outlineTexts != null)
            {
                for (int i = 0; i < outlineTexts.Length; i++)
                    if (outlineTexts[i] != null) outlineTexts[i].text = displayText;
            }

            base.Activate(position);
        }

        protected override void UpdatePosition(float progress)
        {
            // Quadratic ease-out: the text rises FloatSpeed (1.8) units in total, quickly at first
            // and then slowly.
            float eased = 1f - Mathf.Pow(1f - progress, 2f);
            float verticalOffset = eased * FloatSpeed;
            // Reads the target's position each frame, so the text moves with it while still
            // rising.
            Vector3 basePosition = followTarget != null ? followTarget.position + followOffset : startPosition;
            transform.position = basePosition + new Vector3(0f, verticalOffset, 0f);
        }

        protected override void Deactivate()
        {
            // Cleared so that a pooled instance reused later does not follow an old target.
            followTarget = null;
            base.Deactivate();
            TextEffectPool<BloodPactTargetTextEffect>.Return(this);
        }

        protected override void UpdateScale(float progress)
        {
            float scale;

            // Four phases: a pop from 0.2 to 1.85 in the first 8%, a settle to 1.35 by 16%, a
            // ±0.04 breathing until 65%, then a shrink to 0.9. With the 2 s lifetime, the pop
            // takes 0.16 s.
            if (progress < 0.08f)
            {
                float t = progress / 0.08f;
                scale = 0.2f + t * 1.65f;
            }
            else if (progress < 0.16f)
            {
                float t = (progress - 0.08f) / 0.08f;
                scale = 1.85f - t * 0.5f;
            }
            else if (progress < 0.65f)
            {
                scale = 1.35f + Mathf.Sin(timer * 16f) * 0.04f;
            }
            else
            {
                float t = (progress - 0.65f) / 0.35f;
                scale = 1.35f - t * 0.45f;
            }

            transform.localScale = Vector3.one * scale;
        }

        protected override void ApplyExtraEffects(float progress)
        {
            if (progress < 0.18f)
            {
                // Random jitter whose range falls from 0.08 to 0 over the first 18%; for example,
                // progress 0.09 gives ±0.04.
                float noise = (1f - progress / 0.18f) * 0.08f;
                transform.position += new Vector3(
                    Random.Range(-noise, noise),
                    Random.Range(-noise, noise), 0);
            }
            else
            {
                // After the jitter, a horizontal sway whose size shrinks to zero as progress
                // reaches 1.
                float wobble = Mathf.Sin(timer * 11f) * 0.08f * (1f - progress);
                transform.position += new Vector3(wobble, 0, 0);
            }
        }
    }
}
