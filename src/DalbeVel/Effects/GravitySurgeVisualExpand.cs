/*
 * Animates and then destroys the ring spawned by GravitySurgeMono. Over duration seconds, it grows
 * the 32-point LineRenderer loop from radius 2 to 30 about its starting position while fading
 * alpha and halving width, then destroys its GameObject.
 */
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Effects
{
    // =========================================================
    // DESTROY VISUAL AFTER SOME TIME
    // =========================================================
    public class GravitySurgeVisualExpand : MonoBehaviour
    {
        /// <summary>
        /// Set to 0.5 s by CreateSurgeVisual right after AddComponent, before Start runs.
        /// </summary>
        public float duration = 1f;
        private float timer = 0f;
        private float startRadius = 2f;
        private float endRadius = 30f;
        private LineRenderer line;
        private Vector3 center;

        private void Start()
        {
            line = GetComponent<LineRenderer>();
            center = transform.position;
        }

        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / duration;

            // The object is destroyed on the first frame in which progress reaches 1.
            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Effect: expanding and fading circle
            float currentRadius = Mathf.Lerp(startRadius, endRadius, progress);
            // Example with duration 0.5 at 0.25 s: progress is 0.5, giving radius 16, start alpha
            // 0.4 and width 0.225.
            float alpha = 1f - progress;

            if (line != null)
            {
                line.startColor = new Color(0.6f, 0.3f, 0.8f, 0.8f * alpha);
                line.endColor = new Color(0.4f, 0.2f, 0.6f, 0.5f * alpha);
                line.startWidth = 0.3f * (1f - progress * 0.5f);
                line.endWidth = 0.3f * (1f - progress * 0.5f);

                for (int i = 0; i < 32; i++)
                {
                    float angle = i / 32f * Mathf.PI * 2;
                    Vector3 pos = center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * currentRadius;
                    line.SetPosition(i, pos);
                }
            }
        }
    }
}
