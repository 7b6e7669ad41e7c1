/*
 * Draws one short-lived shot streak for Scorch Scatter with a LineRenderer, and the line hands
 * itself back to ScorchScatterPool when it finishes. ScorchScatterPool calls Initialize once when
 * it creates a line. It calls Play each time the line is reused. Update then animates the segment
 * over DURATION seconds. It first grows from the start point toward the end point, then its tail
 * follows until the segment collapses at the end point. The colour depends on whether the shooter
 * is on the local player's team.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Компонент визуальной линии выстрела через пул для Scorch Scatter.
    /// </summary>
    public class ScorchScatterLine : MonoBehaviour
    {
        /// <summary>
        /// Created by Initialize, so Play and Update need Initialize to have run first.
        /// </summary>
        private LineRenderer lineRenderer;
        private bool isPlaying = false;
        /// <summary>
        /// One material built from the Sprites/Default shader, shared by every line instance and
        /// created by whichever line is initialized first.
        /// </summary>
        private static Material sharedMaterial;

        /// <summary>
        /// Lifetime of one shot in seconds; Update turns elapsed time into a 0..1 progress by
        /// dividing by this.
        /// </summary>
        private const float DURATION = 0.18f;
        /// <summary>
        /// The width runs from START_WIDTH at the first point to END_WIDTH at the second, along the
        /// line rather than over time.
        /// </summary>
        private const float START_WIDTH = 0.12f;
        private const float END_WIDTH = 0.04f;

        private Vector3 startPoint;
        private Vector3 endPoint;
        private float startTime;
        /// <summary>
        /// Green for shots from the local player's team and a pink-magenta for everyone else,
        /// chosen in Play.
        /// </summary>
        private static readonly Color FRIENDLY_COLOR = new Color(0.0f, 1.0f, 0.1f);
        private static readonly Color ENEMY_COLOR = new Color(1.0f, 0.4f, 1.0f);

        public void Initialize()
        {
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.material = sharedMaterial;
            lineRenderer.positionCount = 2;
            lineRenderer.useWorldSpace = true;
            lineRenderer.shadowCastingMode = ShadowCastingMode.Off;
            lineRenderer.receiveShadows = false;
            lineRenderer.sortingOrder = 10;
            lineRenderer.numCapVertices = 3;
            
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0f, START_WIDTH);
            curve.AddKey(1f, END_WIDTH);
            // A two-key curve, so the width tapers linearly along the line, from 0.12 at position
            // 0 to 0.04 at the segment's end.
            lineRenderer.widthCurve = curve;
        }

        /// <summary>
        /// Restarts the animation from the current time and rebuilds the gradient, which fades in
        /// both brightness and alpha along the line from the shooter's end to the far end.
        /// </summary>
        public void Play(Vector2 from, Vector2 to, Player owner)
        {
            startPoint = from;
            endPoint = to;
            startTime = Time.time;
            isPlaying = true;

            Color ownerColor = IsFriendlyForLocalPlayer(owner) ? FRIENDLY_COLOR : ENEMY_COLOR;

            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(ownerColor, 0f),
                    new GradientColorKey(ownerColor * 0.8f, 0.5f),
                    new GradientColorKey(ownerColor * 0.5f, 1.0f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.7f, 0.5f),
                    new GradientAlphaKey(0.3f, 1.0f)
                }
            );
            lineRenderer.colorGradient = gradient;
            
            // Both points start at the origin, so the line shows as zero length until the first
            // Update extends it.
            lineRenderer.SetPosition(0, startPoint);
            lineRenderer.SetPosition(1, startPoint);
            lineRenderer.enabled = true;
        }

        private void Update()
        {
            if (!isPlaying) return;

            float elapsed = Time.time - startTime;
            float progress = elapsed / DURATION;

            // At 0.18 s or later the line hides itself and goes back to the pool, so the pool must
            // not hand this instance out again while it is still playing.
            if (progress >= 1f)
            {
                isPlaying = false;
                lineRenderer.enabled = false;
                ScorchScatterPool.Return(this);
                return;
            }

            // The head moves 1.5 times as fast as progress and reaches the end at progress 2/3.
            // The tail starts at progress 0.2 and reaches the end at about 0.87. At progress 0.5
            // (0.09 s), the segment spans 45 % to 75 % of the shot.
            float extendProgress = Mathf.Clamp01(progress * 1.5f);
            float retractProgress = Mathf.Clamp01((progress - 0.2f) * 1.5f);
            
            Vector3 currentEnd = Vector3.Lerp(startPoint, endPoint, extendProgress);
            Vector3 currentStart = Vector3.Lerp(startPoint, endPoint, retractProgress);

            lineRenderer.SetPosition(0, currentStart);
            lineRenderer.SetPosition(1, currentEnd);
            
            float currentAlpha = 1f - (progress * 0.5f);
            Color c = lineRenderer.colorGradient.Evaluate(0f);
            c.a = currentAlpha;
        }

        /// <summary>
        /// Finds the first player whose Photon view is owned by this client and compares team IDs.
        /// It returns false, so the enemy colour is used, when the owner is null, there is no
        /// PlayerManager, or no local player is found.
        /// </summary>
        private bool IsFriendlyForLocalPlayer(Player owner)
        {
            if (owner == null || PlayerManager.instance == null) return false;

            int ownerTeamID = owner.teamID;
            var players = PlayerManager.instance.players;

            for (int i = 0; i < players.Count; i++)
            {
                Player candidate = players[i];
                if (candidate != null && candidate.data != null && candidate.data.view != null && candidate.data.view.IsMine)
                {
                    return candidate.teamID == ownerTeamID;
                }
            }

            return false;
        }
    }
}
