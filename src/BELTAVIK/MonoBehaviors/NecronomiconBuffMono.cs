/*
 * A timed buff built on ReversibleEffect that tints the player once with a ColorEffect on the
 * first update after start, and removes its stat modifiers and the tint when disabled or
 * destroyed.
 */
using ModdingUtils.MonoBehaviours;
using Sonigon;
using UnboundLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DalbeVel.Cards
{
    public class NecronomiconBuffMono : ReversibleEffect
    {
        private bool setColor;

        private bool setStats;
        private float startTime;
        private Color color = Color.red;
        private ColorEffect colorEffect;


        /// <summary>
        /// The color is only used on the first OnUpdate after start, so it must be set before then.
        /// </summary>
        public void SetColor(Color color)
        {
            this.color = color;
        }

        public override void OnStart()
        {
            ResetTimer();
            setColor = true;

        }

        public override void OnUpdate()
        {
            if (setColor)
            {
                ApplyColor();
                setColor = false;
            }

            if (setStats)
            {
                ApplyModifiers();
            }
        }

        private void ApplyColor()
        {
            // Color.clear means no tint, and no ColorEffect is added.
            if (!(color != Color.clear))
                return;
            
            colorEffect = player.gameObject.AddComponent<ColorEffect>();
            colorEffect.SetColor(color);
            
        }

        private void ResetTimer()
        {
            startTime = Time.time;
        }

        public override void OnOnDisable()
        {
            ClearModifiers(false);
            // The tint component is removed together with the modifiers, so the player's color
            // goes back when the buff ends.
            Object.Destroy(colorEffect);
        }

        public override void OnOnDestroy()
        {
            ClearModifiers(false);
            Object.Destroy(colorEffect);
        }


    }
}
