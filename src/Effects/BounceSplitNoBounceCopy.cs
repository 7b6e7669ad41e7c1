/*
 * Component for a split projectile copy that stops it bouncing, assigns its owner by player ID and
 * turns on full self-damage. For a short grace period it also lets two split copies pass through
 * each other. Configure sets the owner and starts both timers, and LateUpdate keeps reapplying the
 * owner and zero reflects until the configure window ends. RemoveBounceComponents strips
 * screen-edge bounces and the reflect effect. A copy marked by MarkCountReservation gives its slot
 * back through BounceSplitEffect.ReleaseSplitCopy when destroyed.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BounceSplitNoBounceCopy : MonoBehaviour
    {
        private const float ConfigureDuration = 0.25f;
        private const float ProjectileCollisionGrace = 0.3f;
        private RayHitReflect reflect;
        private ProjectileHit projectileHit;
        private float configureUntil;
        private float ignoreProjectileCollisionUntil;
        private int ownerPlayerID = -1;
        private bool countsAgainstLimit;

        public bool IsIgnoringProjectileCollisions => Time.time <= ignoreProjectileCollisionUntil;

        public void Configure(int ownerID)
        {
            ownerPlayerID = ownerID;
            configureUntil = Time.time + ConfigureDuration;
            // The grace window is set only once. Configure at t=10 ends grace at 10.3 and
            // configuring at 10.25; a second call at 10.1 moves configuring to 10.35 but leaves
            // grace at 10.3.
            if (ignoreProjectileCollisionUntil <= 0f) ignoreProjectileCollisionUntil = Time.time + ProjectileCollisionGrace;
            ApplyOwner();
            EnableSelfDamage();
            ApplyNoBounce();
        }

        private void Awake()
        {
            reflect = GetComponent<RayHitReflect>();
            projectileHit = GetComponent<ProjectileHit>();
        }

        private void Start()
        {
            EnableSelfDamage();
            ApplyNoBounce();
        }

        private void OnDestroy()
        {
            // The flag is cleared before releasing, so the slot is given back at most once.
            if (countsAgainstLimit && ownerPlayerID >= 0)
            {
                countsAgainstLimit = false;
                BounceSplitEffect.ReleaseSplitCopy(ownerPlayerID);
            }
        }

        private void LateUpdate()
        {
            if (Time.time <= configureUntil)
            {
                ApplyOwner();
                ApplyNoBounce();
            }
        }

        private void ApplyOwner()
        {
            if (ownerPlayerID < 0) return;
            if (projectileHit == null) projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit == null) return;

            Player owner = BounceSplitEffect.FindPlayer(ownerPlayerID);
            if (owner == null) return;

            projectileHit.ownPlayer = owner;
            projectileHit.ownWeapon = owner.data?.weaponHandler?.gun?.gameObject;
        }

        private void ApplyNoBounce()
        {
            if (reflect == null) reflect = GetComponent<RayHitReflect>();
            if (reflect != null) reflect.reflects = 0;
        }

        public void RemoveBounceComponents()
        {
            ScreenEdgeBounce[] bounces = GetComponentsInChildren<ScreenEdgeBounce>();
            for (int i = 0; i < bounces.Length; i++)
            {
                if (bounces[i] != null)
                {
                    bounces[i].enabled = false;
                    // Disabling first stops the bounce acting for the rest of the frame, since
                    // Destroy takes effect at frame end.
                    Destroy(bounces[i]);
                }
            }

            if (projectileHit == null) projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit == null || projectileHit.effects == null) return;

            if (reflect == null) reflect = GetComponent<RayHitReflect>();
            if (reflect == null) return;

            // Iterates backwards so RemoveAt does not shift entries not yet visited.
            for (int i = projectileHit.effects.Count - 1; i >= 0; i--)
            {
                if (projectileHit.effects[i] == reflect) projectileHit.effects.RemoveAt(i);
            }
        }

        public void MarkCountReservation(int ownerID)
        {
            // Repeat calls keep the first owner and do not reserve again.
            if (countsAgainstLimit) return;

            ownerPlayerID = ownerID;
            countsAgainstLimit = true;
        }

        private void EnableSelfDamage()
        {
            if (projectileHit == null) projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit == null) return;

            projectileHit.fullSelfDamage = true;
            projectileHit.RemoveOwnPlayerFromPlayersHit();
        }

        public static bool ShouldIgnoreProjectileCollision(GameObject targetProjectilePart, GameObject incomingProjectile)
        {
            if (targetProjectilePart == null || incomingProjectile == null) return false;

            BounceSplitNoBounceCopy target = targetProjectilePart.GetComponentInParent<BounceSplitNoBounceCopy>();
            BounceSplitNoBounceCopy incoming = incomingProjectile.GetComponentInParent<BounceSplitNoBounceCopy>();
            // Collisions are ignored only between two split copies; any other projectile pair
            // returns false.
            if (target == null || incoming == null) return false;

            // Either copy still being in its grace period is enough to ignore the hit.
            return target.IsIgnoringProjectileCollisions || incoming.IsIgnoringProjectileCollisions;
        }
    }
}
