/*
 * Draws circle rings with a LineRenderer that grow or shrink, fade out over a set time and then
 * destroy their own GameObject. CreateEffect builds one ring at a fixed world position.
 * CreatePulsingEffect spawns a PulseRunner object whose coroutine emits rings at even intervals,
 * each one either parented to an owner transform or placed at a world position. Each frame, a ring
 * moves its radius linearly from start to end and lowers its alpha from one to zero. The runner
 * and each ring stop early once the owner's Player is dead. Update relies on Setup having supplied
 * the renderer and segment count.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using ModdingUtils.MonoBehaviours;

namespace DalbeVel.MonoBehaviors
{
    public class CircleWaveEffect : MonoBehaviour
    {
        /// <summary>
        /// Setup overwrites all of these, so the initial values matter only if Update ran before
        /// Setup.
        /// </summary>
        private LineRenderer lineRenderer;
        private int segments;
        /// <summary>
        /// Seconds since the ring started; it drives both the radius and the alpha.
        /// </summary>
        private float elapsed = 0f;
        private float duration = 0.5f;
        private float startRadius = 0f;
        private float endRadius = 3f;
        private Color startColor = Color.white;
        /// <summary>
        /// Optional transform whose Player is checked for death every frame; when it is null the
        /// ring always runs its full duration.
        /// </summary>
        private Transform owner;

        /// <summary>
        /// default(Color) is transparent black (0,0,0,0), so omitting the color gives white.
        /// Passing exactly that color on purpose also gives white.
        /// </summary>
        public void Setup(LineRenderer lr, int segs, float dur = 0.5f, float startRad = 0f, float endRad = 3f, Color color = default(Color), Transform owner = null)
        {
            lineRenderer = lr;
            segments = segs;
            duration = dur;
            startRadius = startRad;
            endRadius = endRad;
            startColor = color == default(Color) ? Color.white : color;
            this.owner = owner;
        }

        private void Update()
        {
            // An owner without a Player component never ends the ring early. Only a Player whose
            // data reports dead does.
            if (owner != null)
            {
                Player p = owner.GetComponent<Player>();
                if (p != null && p.data != null && p.data.dead)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            elapsed += Time.deltaTime;

            // Strict greater-than lets the frame where elapsed equals duration still draw, at the
            // end radius with alpha zero.
            if (elapsed > duration)
            {
                Destroy(gameObject);
                return;
            }

            // With start 0, end 3, duration 0.5 and elapsed 0.25, the radius is 0 + 0.5 × 3 = 1.5.
            // A start larger than the end makes the ring contract instead.
            float radius = startRadius + (elapsed / duration) * (endRadius - startRadius);
            // segments + 1 points make the first point (angle 0) and the last (angle 2π) coincide,
            // closing the loop. The creators set positionCount to the same segments + 1 before
            // handing the renderer over.
            Vector3[] positions = new Vector3[segments + 1];

            for (int i = 0; i <= segments; i++)
            {
                // With 64 segments, each step is 2π/64 ≈ 0.098 radians.
                float angle = (float)i / segments * Mathf.PI * 2;
                float x = Mathf.Cos(angle) * radius;
                float y = Mathf.Sin(angle) * radius;
                // z is 0 and the renderer uses local space, so the ring lies in the XY plane
                // centred on its GameObject and follows it if that object moves.
                positions[i] = new Vector3(x, y, 0);
            }

            lineRenderer.SetPositions(positions);

            // Alpha falls linearly, for example to 0.5 at elapsed 0.25 of 0.5. The given color's
            // own alpha is replaced here, so a ring always starts fully opaque.
            float alpha = 1f - (elapsed / duration);
            Color currentColor = new Color(startColor.r, startColor.g, startColor.b, alpha);
            lineRenderer.startColor = currentColor;
            lineRenderer.endColor = currentColor;
        }

        /// <summary>
        /// The ring is not parented; owner is passed on only for the per-frame death check. The
        /// start radius is drawn immediately, so the ring has its correct size before its first
        /// Update. Callers get the GameObject back so they can track it or destroy it early.
        /// </summary>
        public static GameObject CreateEffect(Vector3 position, float duration = 0.5f, float startRadius = 0f, float endRadius = 3f, Color color = default(Color), Transform owner = null)
        {
            GameObject circle = new GameObject("CircleWaveEffect");
            circle.transform.position = position;

            LineRenderer lr = circle.AddComponent<LineRenderer>();

            // Each ring gets its own material instance.
            lr.material = new Material(Shader.Find("Sprites/Default"));
            Color baseColor = color == default(Color) ? Color.white : color;
            lr.startColor = baseColor;
            lr.endColor = baseColor;
            lr.startWidth = 0.2f;
            lr.endWidth = 0.2f;
            // Local space keeps the points relative to the ring's transform, so the GameObject's
            // position is the circle's centre.
            lr.useWorldSpace = false;

            int segments = 64;
            Vector3[] initPositions = new Vector3[segments + 1];
            float initRadius = startRadius;
            for (int i = 0; i <= segments; i++)
            {
                float angle = (float)i / segments * Mathf.PI * 2;
                float x = Mathf.Cos(angle) * initRadius;
                float y = Mathf.Sin(angle) * initRadius;
                initPositions[i] = new Vector3(x, y, 0);
            }
            lr.positionCount = segments + 1;
            lr.SetPositions(initPositions);

            CircleWaveEffect waveScript = circle.AddComponent<CircleWaveEffect>();
            waveScript.Setup(lr, segments, duration, startRadius, endRadius, baseColor, owner);

            return circle;
        }

        /// <summary>
        /// Returns the runner object, not the rings. Destroying it stops further pulses, but rings
        /// already spawned live on. position is used only when owner is null. Pulses start
        /// totalDuration / pulseCount apart, so 2 s and 3 pulses give one every ≈0.667 s. With 0.5
        /// s pulses that leaves short gaps between them.
        /// </summary>
        public static GameObject CreatePulsingEffect(Transform owner = null, Vector3 position = default(Vector3), float totalDuration = 2f, int pulseCount = 3, float pulseDuration = 0.5f, float startRadius = 0.2f, float endRadius = 3.5f, Color color = default(Color), float lineWidth = 0.2f)
        {
            GameObject runnerObj = new GameObject("CircleWavePulseRunner");
            PulseRunner runner = runnerObj.AddComponent<PulseRunner>();
            runner.StartPulsing(owner, position, totalDuration, pulseCount, pulseDuration, startRadius, endRadius, color == default(Color) ? Color.white : color, lineWidth);
            return runnerObj;
        }

        /// <summary>
        /// Hosts the pulse coroutine. Its GameObject acts as the handle and destroys itself after
        /// the last wait or when the owner dies.
        /// </summary>
        private class PulseRunner : MonoBehaviour
        {
            public void StartPulsing(Transform owner, Vector3 worldPos, float totalDur, int count, float pulseDur, float startRad, float endRad, Color color, float lineWidth = 0.2f)
            {
                StartCoroutine(RunPulses(owner, worldPos, totalDur, count, pulseDur, startRad, endRad, color, lineWidth));
            }

            private IEnumerator RunPulses(Transform owner, Vector3 worldPos, float totalDur, int count, float pulseDur, float startRad, float endRad, Color color, float lineWidth)
            {
                // A count of zero skips the loop, so the runner destroys itself at once. Float
                // division by zero does not throw.
                float interval = totalDur / count;
                for (int i = 0; i < count; i++)
                {
                    // The death check happens before every pulse, so no further pulses are emitted
                    // once the owner is dead.
                    if (owner != null)
                    {
                        Player ownerPlayer = owner.GetComponent<Player>();
                        if (ownerPlayer != null && ownerPlayer.data.dead)
                        {
                            Destroy(gameObject);
                            yield break;
                        }
                    }

                    // SetParent keeps the world position, then localPosition zero snaps the ring
                    // onto the owner's pivot so it travels with the owner.
                    if (owner != null)
                    {
                        GameObject effect = new GameObject("CircleWavePulse");
                        effect.transform.SetParent(owner, true);
                        effect.transform.localPosition = Vector3.zero;
                        
                        SetupEffect(effect, pulseDur, startRad, endRad, color, owner, lineWidth);
                    }
                    else
                    {
                        // World-position rings go through CreateEffect, which always uses a line
                        // width of 0.2 because it takes no width parameter.
                        CreateEffect(worldPos, pulseDur, startRad, endRad, color, null);
                    }
                    
                    // The wait follows every pulse, including the last, so the runner lives for
                    // the full totalDur before destroying itself.
                    yield return new WaitForSeconds(interval);
                }
                
                Destroy(gameObject);
            }

            /// <summary>
            /// Repeats CreateEffect's renderer setup on an object that is already parented, and
            /// adds a configurable line width.
            /// </summary>
            private void SetupEffect(GameObject go, float dur, float startRad, float endRad, Color color, Transform owner, float lineWidth)
            {
                LineRenderer lr = go.AddComponent<LineRenderer>();
                lr.material = new Material(Shader.Find("Sprites/Default"));
                lr.startColor = color;
                lr.endColor = color;
                lr.startWidth = lr.endWidth = lineWidth; // Configurable line width
                lr.useWorldSpace = false;
                
                int segments = 64;
                lr.positionCount = segments + 1;
                Vector3[] positions = new Vector3[segments + 1];
                for (int i = 0; i <= segments; i++)
                {
                    float angle = (float)i / segments * Mathf.PI * 2;
                    positions[i] = new Vector3(Mathf.Cos(angle) * startRad, Mathf.Sin(angle) * startRad, 0);
                }
                lr.SetPositions(positions);

                CircleWaveEffect script = go.AddComponent<CircleWaveEffect>();
                script.Setup(lr, segments, dur, startRad, endRad, color, owner);
            }
        }
    }
}
