/*
 * Gives every projectile fired by the owner's gun a behaviour that watches for a near miss and
 * then turns the bullet back at the enemy it passed. LastChanceMono subscribes to the gun's shoot
 * event in Start, adds LastChanceBulletMono to each new projectile at most once, and unsubscribes
 * in OnDestroy. The bullet component runs a two-state machine from Update: it scans for the
 * nearest enemy until one comes within the pass radius, waits until the bullet has moved a set
 * distance past its closest approach, then homes on that player briefly before removing itself.
 * Removing it restores gravity and frees the blink ring it created.
 */
using UnityEngine;
using UnboundLib;
using DalbeVel;
using DalbeVel.Cards;

namespace DalbeVel.Effects
{
    public class LastChanceMono : MonoBehaviour
    {
        private Gun gun;
        private CharacterData data;
        private System.Action<GameObject> shootAction;

        /// <summary>
        /// The gun is reached through CharacterData; if either is missing no handler is attached,
        /// and the null check in OnDestroy then skips the unsubscribe.
        /// </summary>
        private void Start()
        {
            data = GetComponent<CharacterData>();
            if (data != null)
            {
                gun = data.weaponHandler.gun;
            }
            
            // The delegate is kept in a field so OnDestroy removes the same instance that was
            // added.
            shootAction = new System.Action<GameObject>(OnShoot);
            if (gun != null)
            {
                gun.ShootPojectileAction += shootAction;
            }
        }

        private void OnShoot(GameObject projectile)
        {
            if (projectile == null) return;
            // This check keeps the count of bullet components on one projectile at one, even if
            // the event fires again for it.
            if (projectile.GetComponent<LastChanceBulletMono>() == null)
            {
                projectile.AddComponent<LastChanceBulletMono>();
            }
        }

        private void OnDestroy()
        {
            if (gun != null && shootAction != null)
            {
                gun.ShootPojectileAction -= shootAction;
            }
        }
    }

    /// <summary>
    /// One instance per projectile. State 0 looks for an enemy and locks onto it, and state 1
    /// steers the bullet at that enemy. Every exit path destroys only this component, so the
    /// projectile itself keeps flying.
    /// </summary>
    public class LastChanceBulletMono : MonoBehaviour
    {
        /// <summary>
        /// PASS_RADIUS is the distance at which an enemy gets locked. TRIGGER_OFFSET is how far the
        /// bullet must move back out past its closest recorded distance before homing starts. For
        /// example, a closest approach of 1.2 starts homing once the distance exceeds 6.2.
        /// </summary>
        private const float PASS_RADIUS = 3f;
        private const float TRIGGER_OFFSET = 5f;
        /// <summary>
        /// Homing speed ramps from 0 toward 40 at 80 units per second each second, so full speed
        /// arrives after 0.5 s, the same as HOMING_TIMEOUT. ROT_SPEED is in degrees per second.
        /// </summary>
        private const float BASE_SPEED = 40f;
        private const float ACCEL = 80f;
        private const float ROT_SPEED = 360f;
        private const float HOMING_TIMEOUT = 0.5f;
        /// <summary>
        /// Limits GetClosestPlayer calls to roughly one every 0.03 s while nothing is locked.
        /// </summary>
        private const float TARGET_SCAN_INTERVAL = 0.03f;

        private int state = 0; // 0 = TrackNearest, 1 = Homing
        private bool wasNear = false;
        private float minDist = float.MaxValue;
        /// <summary>
        /// Set once Homing has lowered simulateGravity, so that OnDestroy raises it back exactly
        /// once.
        /// </summary>
        private bool gravityDisabled = false;

        private Player lockedTarget;
        private Vector3 homingDir;
        private float currentSpeed = 0f;
        private float homingTimer = 0f;
        
        private const float BLINK_INTERVAL = 0.08f;
        private const float BLINK_RADIUS = 0.5f;
        private float blinkTimer = 0f;
        private bool blinkState = false;
        private float targetScanTimer = 0f;

        private MoveTransform moveTransform;
        private Player ownPlayer;
        private LineRenderer blinkRenderer;
        private Material blinkMaterial;
        private ProjectileHit projectileHit;
        /// <summary>
        /// The last sinceReflect value seen, compared each frame to spot a fresh bounce.
        /// </summary>
        private float prevSinceReflect = 0f;

        private void Start()
        {
            moveTransform = GetComponent<MoveTransform>();
            projectileHit = GetComponent<ProjectileHit>();
            // When there is no ProjectileHit the value 10 is stored but never read, because Update
            // skips the bounce check.
            prevSinceReflect = projectileHit != null ? projectileHit.sinceReflect : 10f;
            
            var attack = GetComponent<SpawnedAttack>();
            if (attack != null)
            {
                // The spawner is used only to skip the shooter's teammates. If it is absent, no
                // team filter is applied.
                ownPlayer = attack.spawner;
            }
        }

        /// <summary>
        /// Builds a closed 10-point ring of radius 0.5 in local space, parented to the bullet so it
        /// moves with it. It starts hidden, and Homing turns it on. The material is created here
        /// and destroyed in OnDestroy.
        /// </summary>
        private void CreateBlinkEffect()
        {
            GameObject blinkObj = new GameObject("LC_Blink");
            blinkObj.transform.SetParent(transform);
            blinkObj.transform.localPosition = Vector3.zero;

            blinkMaterial = new Material(Shader.Find("Sprites/Default"));
            blinkRenderer = blinkObj.AddComponent<LineRenderer>();
            blinkRenderer.useWorldSpace = false;
            blinkRenderer.loop = true;
            blinkRenderer.startWidth = 0.15f;
            blinkRenderer.endWidth = 0.15f;
            blinkRenderer.material = blinkMaterial;
            blinkRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            blinkRenderer.receiveShadows = false;

            int segments = 10;
            blinkRenderer.positionCount = segments;
            for (int i = 0; i < segments; i++)
            {
                // Example: i = 5 gives an angle of pi, which is the point (-0.5, 0).
                float angle = (float)i / segments * 2f * Mathf.PI;
                blinkRenderer.SetPosition(i, new Vector3(
                    Mathf.Cos(angle) * BLINK_RADIUS,
                    Mathf.Sin(angle) * BLINK_RADIUS,
                    0f
                ));
            }

            blinkRenderer.enabled = false;
        }

        private void Update()
        {
            if (moveTransform == null) return;

            if (projectileHit != null)
            {
                float currentSinceReflect = projectileHit.sinceReflect;
                // A bounce is recognised when the timer had grown past 0.5 s and has just dropped
                // below 0.05 s, meaning a reflection reset it. The component then removes itself,
                // so a bounced bullet flies on normally.
                bool isBouncingOff = prevSinceReflect > 0.5f && currentSinceReflect < 0.05f;
                if (isBouncingOff)
                {
                    Destroy(this);
                    return;
                }
                prevSinceReflect = currentSinceReflect;
            }

            switch (state)
            {
                case 0: TrackNearest(); break;
                case 1: Homing();       break;
            }
        }

        private Vector3 GetTargetCenter()
        {
            if (lockedTarget == null) return Vector3.zero;
            Collider2D col = lockedTarget.GetComponent<Collider2D>();
            return col != null ? col.bounds.center : lockedTarget.transform.position;
        }

        private void TrackNearest()
        {
            // Before any lock, the nearest player is checked only when the scan timer runs out.
            // Each rejection returns early and waits for the next scan.
            if (!wasNear)
            {
                targetScanTimer -= Time.deltaTime;
                if (targetScanTimer > 0f) return;
                targetScanTimer = TARGET_SCAN_INTERVAL;

                Player nearest = PlayerManager.instance.GetClosestPlayer(transform.position, true);
                if (nearest == null) return;
                if (nearest.data.dead || !nearest.gameObject.activeInHierarchy) return;
                // Only the single closest player is considered, so a closer teammate prevents
                // locking onto a farther enemy during that scan.
                if (ownPlayer != null && nearest.teamID == ownPlayer.teamID) return;

                float d = Vector2.Distance(transform.position, nearest.data.playerVel.position);
                if (d < PASS_RADIUS)
                {
                    wasNear        = true;
                    lockedTarget   = nearest;
                    minDist        = d;
                }
            }
            else
            {
                // After the lock, losing the target to death or deactivation ends the effect.
                if (lockedTarget == null || lockedTarget.data.dead || !lockedTarget.gameObject.activeInHierarchy)
                {
                    Destroy(this);
                    return;
                }

                float dist = Vector2.Distance(transform.position, lockedTarget.data.playerVel.position);
                // minDist records the closest approach so far, which is the reference point for
                // TRIGGER_OFFSET.
                if (dist < minDist) minDist = dist;

                if (dist > minDist + TRIGGER_OFFSET)
                {
                    state = 1;
                }
            }
        }

        /// <summary>
        /// The first call does one-time setup. It stops the bullet, lowers simulateGravity by one,
        /// resets speed and timer, shows the ring, and aims straight at the target centre. If the
        /// bullet sits on the target, it uses the bullet's right vector instead.
        /// </summary>
        private void Homing()
        {
            if (!gravityDisabled)
            {
                moveTransform.velocity     = Vector3.zero;
                moveTransform.simulateGravity--;
                gravityDisabled            = true;
                currentSpeed               = 0f;
                homingTimer                = 0f;
                CreateBlinkEffect();
                Vector3 toTarget = GetTargetCenter() - transform.position;
                toTarget.z = 0f;
                homingDir = toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : transform.right;
                if (blinkRenderer != null) blinkRenderer.enabled = true;
            }

            homingTimer += Time.deltaTime;
            // Homing lasts at most 0.5 s. At that point, or when the target is lost, the component
            // removes itself and the bullet keeps its last velocity with gravity restored.
            if (homingTimer >= HOMING_TIMEOUT || lockedTarget == null || lockedTarget.data.dead || !lockedTarget.gameObject.activeInHierarchy)
            {
                Destroy(this);
                return;
            }

            Vector3 targetPos = GetTargetCenter();

            Vector3 dirToTarget = targetPos - transform.position;
            dirToTarget.z = 0f;
            if (dirToTarget.sqrMagnitude > 0.0001f)
            {
                // Turning is capped at 360 degrees per second, about 6 degrees per frame at 60
                // fps, so the bullet curves instead of snapping.
                homingDir = Vector3.RotateTowards(homingDir, dirToTarget.normalized, ROT_SPEED * Mathf.Deg2Rad * Time.deltaTime, 0f);
            }

            currentSpeed = Mathf.MoveTowards(currentSpeed, BASE_SPEED, ACCEL * Time.deltaTime);

            moveTransform.velocity = homingDir * currentSpeed;
            // Zeroing z keeps the motion in the 2D plane.
            moveTransform.velocity.z = 0f;

            blinkTimer += Time.deltaTime;
            if (blinkTimer >= BLINK_INTERVAL && blinkRenderer != null)
            {
                blinkTimer = 0f;
                blinkState = !blinkState;
                // Alpha toggles between 1 and 0 every 0.08 s, which makes the red ring flash.
                Color c = blinkState ? new Color(1f, 0f, 0f, 1f) : new Color(1f, 0f, 0f, 0f);
                blinkRenderer.startColor = c;
                blinkRenderer.endColor = c;
            }
        }

        /// <summary>
        /// Undoes Homing's gravity change and removes the ring and its material. This runs both
        /// when the component removes itself and when the projectile is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (gravityDisabled)
            {
                gravityDisabled = false;
                if (moveTransform != null) moveTransform.simulateGravity++;
            }

            if (blinkRenderer != null)
                Destroy(blinkRenderer.gameObject);
            
            if (blinkMaterial != null)
                Destroy(blinkMaterial);
        }
    }
}
