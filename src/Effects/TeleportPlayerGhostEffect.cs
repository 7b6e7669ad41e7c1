/*
 * Spawns a short-lived, team-coloured copy of a player's sprite at a given position, which fades
 * out and grows over 0.8 seconds. Create builds the object and calls Setup before any frame runs,
 * and Update then animates the copy and destroys it early if its owner dies or goes away.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class TeleportPlayerGhostEffect : MonoBehaviour
    {
        public static GameObject Create(Player player, Vector3 position)
        {
            // Returns null instead of an object when there is no player or no SpriteRenderer under
            // it to copy.
            if (player == null) return null;

            var playerSprite = player.GetComponentInChildren<SpriteRenderer>();
            if (playerSprite == null) return null;

            var ghostObject = new GameObject("TeleportPlayerGhost");
            var ghost = ghostObject.AddComponent<TeleportPlayerGhostEffect>();
            ghost.Setup(player, playerSprite, position);

            return ghostObject;
        }

        private void Setup(Player player, SpriteRenderer source, Vector3 position)
        {
            owner = player;
            transform.position = position;
            transform.localScale = player.transform.localScale;
            initialScale = transform.localScale;
            
            var teamColor = player.GetTeamColors().color;
            color = teamColor;

            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = source.sprite;
            spriteRenderer.flipX = source.flipX;
            spriteRenderer.material = GetMaterial();
            // Starts at 0.6 alpha, the same value Update lerps down from, so the first frame does
            // not jump.
            spriteRenderer.color = new Color(color.r, color.g, color.b, 0.6f);
            spriteRenderer.sortingLayerName = "MostFront";
            spriteRenderer.sortingOrder = 40;
        }

        /// <summary>
        /// One material, created lazily on first use, is shared by all ghosts.
        /// </summary>
        private static Material GetMaterial()
        {
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            return sharedMaterial;
        }

        private void Update()
        {
            if (owner == null || owner.data == null || owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            timer += Time.deltaTime;
            float progress = timer / life;

            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Progress runs from 0 to 1 over life: at timer 0.4, progress 0.5 gives alpha 0.3 and
            // a scale 1.15 times the starting scale.
            float alpha = Mathf.Lerp(0.6f, 0f, progress);
            spriteRenderer.color = new Color(color.r, color.g, color.b, alpha);
            transform.localScale = initialScale * (1f + progress * 0.3f);
        }

        private static Material sharedMaterial;
        private SpriteRenderer spriteRenderer;
        private Player owner;
        private float life = 0.8f;
        private float timer;
        private Color color;
        private Vector3 initialScale;
    }
}
