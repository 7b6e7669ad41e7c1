/*
 * Forwards RayHitReflect's reflectAction events to DestroyerChunkManager.TryBreakFromProjectile,
 * with this object's ProjectileHit and a per-hit chunk count. Initialize sets both and subscribes
 * right away. Start fills in a missing ProjectileHit from the same object and subscribes again,
 * which changes nothing if the same RayHitReflect is found. OnDestroy unsubscribes so the event
 * stops calling this component.
 */
using UnityEngine;

namespace DalbeVel
{
    public class DestroyerProjectileBreakHandler : MonoBehaviour
    {
        public void Initialize(ProjectileHit hit, int chunksPerHit)
        {
            this.projectileHit = hit;
            // The count is clamped to 1 through 5, so 0 becomes 1 and 8 becomes 5; if Initialize
            // is never called it stays at the field default of 1.
            this.breakCount = Mathf.Clamp(chunksPerHit, 1, 5);
            RegisterReflect();
        }

        private void Start()
        {
            if (this.projectileHit == null)
            {
                this.projectileHit = base.GetComponent<ProjectileHit>();
            }

            RegisterReflect();
        }

        private void OnDestroy()
        {
            if (this.reflect != null)
            {
                this.reflect.reflectAction -= new System.Action<HitInfo>(this.TryBreakHit);
            }
        }

        public void TryBreakHit(HitInfo hitInfo)
        {
            if (this.projectileHit == null)
            {
                this.projectileHit = base.GetComponent<ProjectileHit>();
            }

            if (this.projectileHit == null || hitInfo.collider == null)
            {
                return;
            }

            // A repeated report of the same contact is dropped here so one contact breaks only one
            // set of chunks.
            if (this.IsDuplicateSameFrameHit(hitInfo.collider, hitInfo.point))
            {
                return;
            }

            DestroyerChunkManager.TryBreakFromProjectile(hitInfo, this.projectileHit, this.breakCount);
        }

        private void RegisterReflect()
        {
            RayHitReflect found = base.GetComponent<RayHitReflect>();
            if (found == null)
            {
                found = base.GetComponentInParent<RayHitReflect>();
            }

            // Returning when nothing changed keeps the two call sites, Initialize and Start, from
            // adding TryBreakHit twice to the same event.
            if (found == this.reflect)
            {
                return;
            }

            if (this.reflect != null)
            {
                this.reflect.reflectAction -= new System.Action<HitInfo>(this.TryBreakHit);
            }

            this.reflect = found;

            if (this.reflect != null)
            {
                this.reflect.reflectAction += new System.Action<HitInfo>(this.TryBreakHit);
            }
        }

        private bool IsDuplicateSameFrameHit(Collider2D collider, Vector2 point)
        {
            int id = collider.GetInstanceID();
            // All three must match to count as a repeat: the same frame, the same collider
            // instance, and points closer than 0.02 units (0.02 squared is 0.0004); points 0.01
            // apart give 0.0001 and are dropped.
            if (this.lastHitFrame == Time.frameCount
                && this.lastHitColliderID == id
                && (this.lastHitPoint - point).sqrMagnitude < 0.0004f)
            {
                return true;
            }

            // Each accepted hit replaces the stored one, so only the most recent hit is compared
            // against.
            this.lastHitFrame = Time.frameCount;
            this.lastHitColliderID = id;
            this.lastHitPoint = point;
            return false;
        }

        private ProjectileHit projectileHit = null;
        private RayHitReflect reflect = null;
        private int breakCount = 1;

        private int lastHitFrame = -1;
        private int lastHitColliderID = 0;
        private Vector2 lastHitPoint = Vector2.zero;
    }
}
