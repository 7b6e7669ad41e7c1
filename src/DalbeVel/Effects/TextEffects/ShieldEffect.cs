/*
 * Draws a pulsing ring around a player, with at most one per player ID tracked in a static
 * dictionary. PlayShieldEffect destroys any tracked ring for that player, builds a unit-circle
 * LineRenderer parented to the player, and attaches a ShieldAnimator. The animator sizes the ring
 * through localScale, fades it, and on finishing removes the dictionary entry before destroying
 * its object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Effects
{
    public class ShieldEffect : MonoBehaviour
    {
        /// <summary>
        /// Shared across all instances and keyed by playerID. A destroyed ring can remain as an
        /// entry until it is overwritten or removed.
        /// </summary>
        private static Dictionary<int, GameObject> activeShields = new Dictionary<int, GameObject>();

        public static void PlayShieldEffect(Player player, Color color, float duration = 1f, float targetRadius = 0.8f)
        {
            if (player == null) return;

            // The != null test uses Unity's destroyed-object check, so an entry whose ring is
            // already gone is not destroyed again.
            if (activeShields.TryGetValue(player.playerID, out GameObject existing) && existing != null)
            {
                Destroy(existing);
            }

            GameObject shieldObj = new GameObject("ShieldEffect");
            // Parented to the player so the ring moves with them. The local position of zero
            // centres it on the player.
            shieldObj.transform.SetParent(player.transform);
            shieldObj.transform.localPosition = Vector3.zero;

            LineRenderer lr = shieldObj.AddComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.loop = true;
            lr.startWidth = 0.1f;
            lr.endWidth = 0.1f;

            int segments = 36;
            lr.positionCount = segments;

            // Each call creates its own material; the ring is drawn on the UI layer at order 10000
            // so it sits on top.
            lr.material = new Material(Shader.Find("Sprites/Default"));
            lr.startColor = color;
            lr.endColor = color;
            lr.sortingLayerName = "UI";
            lr.sortingOrder = 10000;

            for (int i = 0; i < segments; i++)
            {
                float angle = (i / (float)segments) * Mathf.PI * 2;
                // Unit radius in local space: the animator's localScale becomes the actual radius,
                // so a targetRadius of 0.8 gives a ring of radius 0.8.
                lr.SetPosition(i, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0));
            }

            shieldObj.AddComponent<ShieldAnimator>().Init(lr, color, duration, targetRadius, player.playerID);
            // This overwrites the entry for the player, so the latest ring is the one a later call
            // will destroy.
            activeShields[player.playerID] = shieldObj;
        }

        /// <summary>
        /// Only forgets the entry; the ring object is not destroyed here.
        /// </summary>
        public static void RemoveShield(int playerID)
        {
            if (activeShields.ContainsKey(playerID))
            {
                activeShields.Remove(playerID);
            }
        }
    }

    public class ShieldAnimator : MonoBehaviour
    {
        private LineRenderer line;
        private Color baseColor;
        private float duration;
        private float targetRadius;
        private int playerID;
        private float startTime;

        public void Init(LineRenderer lr, Color color, float dur, float radius, int pid)
        {
            line = lr;
            baseColor = color;
            duration = dur;
            targetRadius = radius;
            playerID = pid;
            startTime = Time.time;

            // Starting at zero scale keeps the ring invisible until the first Update grows it.
            transform.localScale = Vector3.zero;
        }

        void Update()
        {
            float t = Time.time - startTime;
            // The progress is measured from Time.time at Init, so it follows scaled game time.
            float progress = t / duration;

            if (progress >= 1f)
            {
                ShieldEffect.RemoveShield(playerID);
                Destroy(gameObject);
                return;
            }

            float scale;
            float alpha;

            // Three phases: ease out to targetRadius with alpha rising in the first 20%, a ±5%
            // pulse (two full cycles) at full alpha until 70%, then growth to 110% while fading
            // out.
            if (progress < 0.2f)
            {
                float p = progress / 0.2f;
                scale = targetRadius * (1 - Mathf.Pow(1 - p, 2f));
                alpha = p;
            }
            else if (progress < 0.7f)
            {
                float p = (progress - 0.2f) / 0.5f;
                float pulse = 1f + Mathf.Sin(p * Mathf.PI * 4) * 0.05f;
                scale = targetRadius * pulse;
                alpha = 1f;
            }
            else
            {
                float p = (progress - 0.7f) / 0.3f;
                scale = targetRadius * (1f + p * 0.1f);
                alpha = 1 - p;
            }

            transform.localScale = Vector3.one * scale;
            // Turns the ring 45 degrees per second; with a plain circle this only shows as the
            // line shading moves.
            transform.Rotate(0, 0, Time.deltaTime * 45f);

            Color c = baseColor;
            // Alpha peaks at 0.85, so the ring never becomes fully opaque.
            c.a = alpha * 0.85f;
            line.startColor = c;
            line.endColor = c;
        }
    }
}
