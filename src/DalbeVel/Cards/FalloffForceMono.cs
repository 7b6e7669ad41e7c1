/*
 * Damps a falling parent's velocity every 0.1 s through its MoveTransform, and always flattens Z.
 * Downward motion above 1 unit/s is slowed harder the steeper the fall: for velocity (3, -4),
 * speed is 5, fallRatio is 0.8 and the divisor is Lerp(1, 2, 0.8) = 1.8, so speed drops to about
 * 2.78, giving about (1.67, -2.22). The cut is taken again on every tick, and the result is never
 * below 1.
 */
using UnityEngine;
using DalbeVel.Cards;

namespace DalbeVel.Cards
{
    public class FalloffForceMono : MonoBehaviour
    {
        private MoveTransform move;
        private float nextUpdateTime;
        private const float updateDelay = 0.1f;

        private const float fallDecel = 2f;
        private const float minSpeed = 1f;

        private void Start()
        {
            move = GetComponentInParent<MoveTransform>();
            nextUpdateTime = Time.time + updateDelay;
        }

        private void Update()
        {
            if (Time.time < nextUpdateTime) return;
            nextUpdateTime = Time.time + updateDelay;
            ApplyFalloff();
        }

        private void ApplyFalloff()
        {
            if (transform.parent == null || move == null) return;

            Vector3 vel = move.velocity;
            vel.z = 0f;

            if (vel.y < 0f)
            {
                float speed = vel.magnitude;
                if (speed > minSpeed)
                {
                    float fallRatio = Mathf.Abs(vel.y) / speed;
                    // The Max with minSpeed keeps a steep fall from being cut below 1 unit/s; the
                    // divisor runs from 1 for a flat path to 2 for a straight drop.
                    float reduced = Mathf.Max(speed / Mathf.Lerp(1f, fallDecel, fallRatio), minSpeed);
                    vel *= reduced / speed;
                }
            }

            move.velocity = vel;
        }
    }
}
