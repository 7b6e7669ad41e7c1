// Replacement for ModdingUtils: ReversibleColorEffect, a ReversibleEffect that tints the player for as long as it lasts.
using UnityEngine;

namespace ModdingUtils.MonoBehaviours
{
    public class ReversibleColorEffect : ReversibleEffect
    {
        private readonly PlayerTint tint = new PlayerTint();

        public void SetColor(Color color)
        {
            tint.Set(gameObject, color);
        }

        public override void OnOnDestroy()
        {
            tint.Restore();
        }
    }
}
