// Replacement for ModdingUtils: ColorEffect, tints the player's sprites while it is on the player.
using System.Collections.Generic;
using UnityEngine;

namespace ModdingUtils.MonoBehaviours
{
    public class ColorEffect : MonoBehaviour
    {
        private readonly PlayerTint tint = new PlayerTint();

        public void SetColor(Color color)
        {
            tint.Set(gameObject, color);
        }

        private void OnDestroy()
        {
            tint.Restore();
        }
    }

    // The colour put on every SpriteRenderer of a player, and the colours they had before.
    internal sealed class PlayerTint
    {
        private readonly Dictionary<SpriteRenderer, Color> originals = new Dictionary<SpriteRenderer, Color>();

        public void Set(GameObject player, Color color)
        {
            foreach (SpriteRenderer r in player.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (!originals.ContainsKey(r))
                {
                    originals[r] = r.color;
                }
                r.color = color;
            }
        }

        public void Restore()
        {
            foreach (KeyValuePair<SpriteRenderer, Color> entry in originals)
            {
                if (entry.Key != null)
                {
                    entry.Key.color = entry.Value;
                }
            }
            originals.Clear();
        }
    }
}
