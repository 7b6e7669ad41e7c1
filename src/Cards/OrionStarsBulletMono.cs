/*
 * Brakes a fired bullet almost to a stop, lets it sink slowly, and once it has travelled far
 * enough, arms it to dash at the nearest enemy player that is in range and in line of sight.
 * Update runs a small state machine: slowdown until speed falls to a threshold, then slow fall
 * while armed, then a short homing phase. Homing ends on a timer, a lost or invalid target, a
 * blocked view or a wall on the next step. Only the instance with projectile authority picks
 * targets and checks walls, and it tells other clients to start or stop homing through static RPCs
 * keyed by view ID and player ID. Gravity is switched off once the bullet stops and is given back
 * on destroy unless homing ran to completion.
 */
using System.Collections;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class OrionStarsBulletMono : MonoBehaviour
    {
        /// <summary>
        /// Deceleration is set so the starting flight speed would reach zero in 0.30 s, but the
        /// stop triggers at 15.5. For example, a flight speed of 60 gives 200 units/s², so the
        /// bullet stops after about (60 - 15.5) / 200 ≈ 0.22 s.
        /// </summary>
        private const float SlowToStopTime = 0.30f;
        private const float StopSpeed = 15.5f;
        private const float FallSpeed = 0.25f;
        /// <summary>
        /// Serves both as the search radius for targets and, with the padding, as the arming
        /// distance: the bullet must have travelled 7 + 1 = 8 units of path before it can home.
        /// </summary>
        private const float TriggerRadius = 7f;
        private const float ActivationDistancePadding = 1f;
        /// <summary>
        /// Speed ramps from 0 toward 40 at 40 units/s², so within the 0.5 s window it reaches at
        /// most 20. The turn rate is in degrees per second and is converted to radians per frame in
        /// UpdateHoming.
        /// </summary>
        private const float HomingDuration = 0.5f;
        private const float HomingSpeed = 40f;
        private const float HomingAcceleration = 40f;
        private const float HomingTurnSpeed = 420f;

        private MoveTransform move;
        private PhotonView view;
        private ProjectileHit projectileHit;
        private RayHitReflect reflect;
        /// <summary>
        /// Cached for every instance because it is static. -1 means it has not been computed yet.
        /// </summary>
        private static int wallLayerMask = -1;
        private Player target;

        private bool hasStopped;
        private bool homingRadiusActive;
        private bool homingActive;
        private bool keepGravityDisabled;
        /// <summary>
        /// Holds the amount subtracted from move.simulateGravity so OnDestroy can add it back. A
        /// value above zero also marks gravity as already disabled.
        /// </summary>
        private int gravityAdjustment;
        private float slowTimer;
        /// <summary>
        /// Captured the first frame the speed exceeds StopSpeed. It keeps the braking rate from
        /// shrinking as the bullet slows.
        /// </summary>
        private float initialFlightSpeed;
        /// <summary>
        /// Sum of the per-frame steps, so it measures path length rather than straight-line
        /// distance from the spawn point.
        /// </summary>
        private float distanceTraveled;
        private float homingTimer;
        private float currentHomingSpeed;
        private Vector3 lastPosition;
        /// <summary>
        /// Kept between frames so each frame can turn it only a limited angle toward the target.
        /// </summary>
        private Vector3 homingDirection;

        private GameObject visualRoot;
        private TrailRenderer flightTrail;
        private LineRenderer ringRenderer;
        private LineRenderer rayRenderer;
        private Material visualMaterial;
        /// <summary>
        /// Non-null while a registration is waiting for its frame, which stops the same
        /// registration being queued twice.
        /// </summary>
        private Coroutine registerEffectsCoroutine;

        public bool IsConfigured { get; set; }

        /// <summary>
        /// Caches sibling components. Start looks them up again if any were missing here.
        /// </summary>
        private void Awake()
        {
            move = GetComponent<MoveTransform>();
            view = GetComponent<PhotonView>();
            projectileHit = GetComponent<ProjectileHit>();
            reflect = GetComponent<RayHitReflect>();
        }

        /// <summary>
        /// Re-fetches components that may have been added after Awake, hooks the reflect callback,
        /// seeds the distance tracker, builds the visuals and queues hit-effect registration.
        /// </summary>
        private void Start()
        {
            if (move == null)
                move = GetComponent<MoveTransform>();
            if (view == null)
                view = GetComponent<PhotonView>();
            if (projectileHit == null)
                projectileHit = GetComponent<ProjectileHit>();
            if (reflect == null)
                reflect = GetComponent<RayHitReflect>();

            if (reflect != null)
                reflect.reflectAction += OnReflect;

            // Seeding here makes the first distance step measure from the spawn point.
            lastPosition = transform.position;
            CreateVisuals();
            RegisterHitEffectsSoon();
        }

        private void OnReflect(HitInfo hit)
        {
        }

        /// <summary>
        /// Callable from outside. A second call while one is pending does nothing.
        /// </summary>
        public void RegisterHitEffectsSoon()
        {
            if (registerEffectsCoroutine != null)
                return;

            registerEffectsCoroutine = StartCoroutine(RegisterHitEffectsAfterProjectileStart());
        }

        /// <summary>
        /// Waits one frame before editing projectileHit.effects. It clears the pending handle first
        /// so a later call can schedule again. Duplicates are removed before the missing-effect
        /// check, so each of the two effects ends up in the list exactly once before the resort.
        /// </summary>
        private IEnumerator RegisterHitEffectsAfterProjectileStart()
        {
            yield return null;
            registerEffectsCoroutine = null;

            if (projectileHit == null)
                projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit == null || projectileHit.effects == null)
                yield break;

            OrionStarsNoPlayerBounce noPlayerBounce = GetComponent<OrionStarsNoPlayerBounce>();
            if (reflect == null)
                reflect = GetComponent<RayHitReflect>();

            RemoveDuplicateEffect(projectileHit, reflect);
            RemoveDuplicateEffect(projectileHit, noPlayerBounce);

            if (reflect != null && !projectileHit.effects.Contains(reflect))
                projectileHit.effects.Add(reflect);
            if (noPlayerBounce != null && !projectileHit.effects.Contains(noPlayerBounce))
                projectileHit.effects.Add(noPlayerBounce);

            projectileHit.ResortHitEffects();
        }

        /// <summary>
        /// Walks backward so RemoveAt never shifts an index still to be visited, and keeps the
        /// occurrence nearest the end. For example, with A as the effect, [A, B, A, A] keeps index
        /// 3 and removes indices 2 and 0, leaving [B, A].
        /// </summary>
        private static void RemoveDuplicateEffect(ProjectileHit hit, RayHitEffect effect)
        {
            if (hit == null || hit.effects == null || effect == null)
                return;

            bool kept = false;
            for (int i = hit.effects.Count - 1; i >= 0; i--)
            {
                if (hit.effects[i] != effect)
                    continue;

                if (!kept)
                {
                    kept = true;
                    continue;
                }

                hit.effects.RemoveAt(i);
            }
        }

        /// <summary>
        /// Visuals and distance update every frame, even without a MoveTransform. Homing takes
        /// priority, then braking, then slow fall. The armed visual is switched on once, while the
        /// target search repeats every frame on the authority instance until it finds a target.
        /// </summary>
        private void Update()
        {
            UpdateFlightVisual();
            UpdateDistanceTraveled();

            if (move == null)
                return;

            if (homingActive)
            {
                UpdateHoming();
                return;
            }

            if (!hasStopped)
            {
                ApplySlowdown();
                return;
            }

            ApplySlowFall();

            if (IsPastHomingActivationDistance())
            {
                if (!homingRadiusActive)
                {
                    homingRadiusActive = true;
                    SetArmedStarVisualActive(true);
                }

                if (HasProjectileAuthority())
                    TryStartHoming();
            }
        }

        /// <summary>
        /// z is zeroed so depth motion never counts toward speed. Because the rate uses the larger
        /// of the remembered and current speed, braking stays constant rather than easing off. A
        /// bullet that never exceeded 15.5 has no remembered speed and stops on its first frame.
        /// </summary>
        private void ApplySlowdown()
        {
            slowTimer += Time.deltaTime;

            Vector3 currentVelocity = move.velocity;
            currentVelocity.z = 0f;
            float currentSpeed = currentVelocity.magnitude;

            if (initialFlightSpeed <= 0f && currentSpeed > StopSpeed)
                initialFlightSpeed = currentSpeed;

            float flightSpeed = Mathf.Max(initialFlightSpeed, currentSpeed);
            float deceleration = flightSpeed / SlowToStopTime;
            float targetSpeed = Mathf.MoveTowards(currentSpeed, 0f, deceleration * Time.deltaTime);

            // On reaching the threshold the bullet enters its stopped state: gravity off, bounces
            // stripped, and a slow constant downward drift.
            if (targetSpeed <= StopSpeed)
            {
                hasStopped = true;
                DisableProjectileGravity();
                RemoveBounceEffects();
                move.velocity = Vector3.down * FallSpeed;
                move.velocity.z = 0f;
                return;
            }

            move.velocity = currentVelocity.normalized * targetSpeed;
            move.velocity.z = 0f;
        }

        /// <summary>
        /// Overwrites velocity every frame so nothing else can accumulate on the drift.
        /// </summary>
        private void ApplySlowFall()
        {
            move.velocity = Vector3.down * FallSpeed;
            move.velocity.z = 0f;
        }

        /// <summary>
        /// A lastPosition of exactly the zero vector is treated as unset, so a step starting at the
        /// world origin is not counted.
        /// </summary>
        private void UpdateDistanceTraveled()
        {
            Vector3 currentPosition = transform.position;
            if (lastPosition != Vector3.zero)
                distanceTraveled += Vector3.Distance(lastPosition, currentPosition);

            lastPosition = currentPosition;
        }

        private bool IsPastHomingActivationDistance()
        {
            float activationDistance = TriggerRadius + ActivationDistancePadding;
            return distanceTraveled >= activationDistance;
        }

        /// <summary>
        /// Zeroes the reflect count and destroys every ScreenEdgeBounce on this object or its
        /// children.
        /// </summary>
        private void RemoveBounceEffects()
        {
            if (reflect == null)
                reflect = GetComponent<RayHitReflect>();
            if (reflect != null)
                reflect.reflects = 0;

            ScreenEdgeBounce[] bounces = GetComponentsInChildren<ScreenEdgeBounce>();
            for (int i = 0; i < bounces.Length; i++)
            {
                if (bounces[i] != null)
                    Destroy(bounces[i]);
            }
        }

        /// <summary>
        /// Starts homing locally first, then broadcasts when online and a view exists. The
        /// receiving authority instance ignores the RPC because it has already started.
        /// </summary>
        private void TryStartHoming()
        {
            Player foundTarget = FindTargetInRadius();
            if (foundTarget == null)
                return;

            StartHoming(foundTarget);

            if (!PhotonNetwork.OfflineMode && view != null)
            {
                NetworkingManager.RPC(typeof(OrionStarsBulletMono), nameof(RPC_StartOrionStarsHoming), view.ViewID, foundTarget.playerID);
            }
        }

        /// <summary>
        /// Homing begins from a standstill with the timer reset. The first direction points
        /// straight at the target centre, or falls back to transform.forward if the target is
        /// within 0.01 units (squared length 0.0001).
        /// </summary>
        private void StartHoming(Player foundTarget)
        {
            if (!IsValidHomingTarget(foundTarget) || move == null)
                return;

            target = foundTarget;
            homingActive = true;
            homingTimer = 0f;
            currentHomingSpeed = 0f;
            move.velocity = Vector3.zero;
            DisableProjectileGravity();
            SetHomingCircleVisualActive(true);

            Vector3 toTarget = GetTargetCenter(target) - transform.position;
            toTarget.z = 0f;
            homingDirection = toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : transform.forward;
        }

        private void StopHoming()
        {
            StopHomingAt(transform.position);
        }

        /// <summary>
        /// Cancels homing and snaps to the given point, keeping the current z. It re-shows the
        /// armed star and resumes the slow fall. Since hasStopped and homingRadiusActive stay true,
        /// the authority instance searches for a new target on the next frame.
        /// </summary>
        private void StopHomingAt(Vector2 position)
        {
            target = null;
            homingActive = false;
            homingTimer = 0f;
            currentHomingSpeed = 0f;
            SetHomingCircleVisualActive(false);
            SetArmedStarVisualActive(true);

            transform.position = new Vector3(position.x, position.y, transform.position.z);
            if (move != null)
            {
                move.velocity = Vector3.down * FallSpeed;
                move.velocity.z = 0f;
            }
        }

        /// <summary>
        /// Static so it can be routed by type. It resolves the bullet by view ID and skips the
        /// authority instance, which has already started homing locally.
        /// </summary>
        [UnboundRPC]
        public static void RPC_StartOrionStarsHoming(int bulletViewID, int targetPlayerID)
        {
            PhotonView bulletView = PhotonNetwork.GetPhotonView(bulletViewID);
            if (bulletView == null)
                return;

            OrionStarsBulletMono bullet = bulletView.GetComponent<OrionStarsBulletMono>();
            if (bullet == null || bullet.HasProjectileAuthority())
                return;

            Player targetPlayer = FindPlayer(targetPlayerID);
            if (targetPlayer == null)
                return;

            bullet.StartHoming(targetPlayer);
        }

        /// <summary>
        /// Sends the stop position so every client snaps to the same point the authority chose.
        /// </summary>
        [UnboundRPC]
        public static void RPC_StopOrionStarsHoming(int bulletViewID, float x, float y)
        {
            PhotonView bulletView = PhotonNetwork.GetPhotonView(bulletViewID);
            if (bulletView == null)
                return;

            OrionStarsBulletMono bullet = bulletView.GetComponent<OrionStarsBulletMono>();
            if (bullet == null || bullet.HasProjectileAuthority())
                return;

            bullet.StopHomingAt(new Vector2(x, y));
        }

        /// <summary>
        /// Only the authority checks line of sight and walls. Other clients keep steering until a
        /// stop RPC arrives or their own timer or target check ends homing. The turn limit is 420°
        /// per second, so at 60 fps the direction rotates at most 7° per frame.
        /// </summary>
        private void UpdateHoming()
        {
            homingTimer += Time.deltaTime;

            if (homingTimer >= HomingDuration || !IsValidHomingTarget(target))
            {
                FinishHoming();
                return;
            }

            Vector3 toTarget = GetTargetCenter(target) - transform.position;
            toTarget.z = 0f;

            if (HasProjectileAuthority() && !HasLineOfSightToTarget(target))
            {
                StopHoming();
                if (!PhotonNetwork.OfflineMode && view != null)
                {
                    NetworkingManager.RPC(typeof(OrionStarsBulletMono), nameof(RPC_StopOrionStarsHoming), view.ViewID, transform.position.x, transform.position.y);
                }
                return;
            }

            if (toTarget.sqrMagnitude > 0.0001f)
            {
                // The final argument of 0 keeps homingDirection at unit length, so speed comes
                // only from currentHomingSpeed.
                homingDirection = Vector3.RotateTowards(homingDirection, toTarget.normalized, HomingTurnSpeed * Mathf.Deg2Rad * Time.deltaTime, 0f);
            }

            currentHomingSpeed = Mathf.MoveTowards(currentHomingSpeed, HomingSpeed, HomingAcceleration * Time.deltaTime);
            Vector3 nextVelocity = homingDirection * currentHomingSpeed;
            Vector2 impactPoint;
            // The wall test uses the velocity about to be applied, so the bullet halts at the
            // impact point instead of entering the wall.
            if (HasProjectileAuthority() && TryGetWallHitOnNextMove(nextVelocity, out impactPoint))
            {
                StopHomingAt(impactPoint);
                if (!PhotonNetwork.OfflineMode && view != null)
                {
                    NetworkingManager.RPC(typeof(OrionStarsBulletMono), nameof(RPC_StopOrionStarsHoming), view.ViewID, impactPoint.x, impactPoint.y);
                }
                return;
            }

            move.velocity = nextVelocity;
            move.velocity.z = 0f;
        }

        /// <summary>
        /// Disables the component, which stops Update and the visual animation and leaves the last
        /// velocity in place. keepGravityDisabled makes OnDestroy skip restoring gravity.
        /// </summary>
        private void FinishHoming()
        {
            keepGravityDisabled = true;
            homingActive = false;
            SetHomingCircleVisualActive(false);
            enabled = false;
        }

        /// <summary>
        /// Starts the best distance at 49 (7²), so only players within 7 units qualify, measured
        /// from playerVel.position when it exists. Ties go to the later player in the list. Line of
        /// sight is tested only for candidates within range.
        /// </summary>
        private Player FindTargetInRadius()
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null)
                return null;

            Player closest = null;
            float closestSqrDistance = TriggerRadius * TriggerRadius;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (!IsValidHomingTarget(player))
                    continue;

                Vector3 position = player.transform.position;
                if (player.data != null && player.data.playerVel != null)
                    position = player.data.playerVel.position;

                float sqrDistance = (position - transform.position).sqrMagnitude;
                if (sqrDistance <= closestSqrDistance && HasLineOfSightToTarget(player))
                {
                    closestSqrDistance = sqrDistance;
                    closest = player;
                }
            }

            return closest;
        }

        private static Player FindPlayer(int playerID)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null)
                return null;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != null && player.playerID == playerID)
                    return player;
            }

            return null;
        }

        /// <summary>
        /// A valid target is non-null, has data, is not dead and is active in the hierarchy.
        /// </summary>
        private bool IsValidTarget(Player player)
        {
            return player != null && player.data != null && !player.data.dead && player.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Excludes the owner's team. If no owner can be found, every valid player qualifies.
        /// </summary>
        private bool IsValidHomingTarget(Player player)
        {
            if (!IsValidTarget(player))
                return false;

            Player owner = GetOwner();
            if (owner == null)
                return true;

            return player.teamID != owner.teamID;
        }

        /// <summary>
        /// Prefers ProjectileHit.ownPlayer and falls back to the SpawnedAttack spawner.
        /// </summary>
        private Player GetOwner()
        {
            if (projectileHit == null)
                projectileHit = GetComponent<ProjectileHit>();

            if (projectileHit != null && projectileHit.ownPlayer != null)
                return projectileHit.ownPlayer;

            SpawnedAttack spawnedAttack = GetComponent<SpawnedAttack>();
            return spawnedAttack != null ? spawnedAttack.spawner : null;
        }

        /// <summary>
        /// Uses the bounds centre of the player's own Collider2D when one exists, otherwise the
        /// transform position.
        /// </summary>
        private Vector3 GetTargetCenter(Player player)
        {
            Collider2D collider = player != null ? player.GetComponent<Collider2D>() : null;
            return collider != null ? collider.bounds.center : player.transform.position;
        }

        private bool HasLineOfSightToTarget(Player player)
        {
            if (player == null)
                return false;

            Vector2 from = transform.position;
            Vector2 to = GetTargetVisiblePoint(player, from);
            return HasLineOfSight(from, to);
        }

        /// <summary>
        /// Picks the point nearest the bullet across the bounds of all enabled child colliders,
        /// falling back to the transform position. The sight ray then aims at the nearest edge of
        /// the hitbox rather than its centre.
        /// </summary>
        private static Vector2 GetTargetVisiblePoint(Player player, Vector2 from)
        {
            if (player == null)
                return from;

            Vector2 bestPoint = player.transform.position;
            float bestDistance = Vector2.Distance(from, bestPoint);

            Collider2D[] colliders = player.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D collider in colliders)
            {
                if (collider == null || !collider.enabled)
                    continue;

                Vector2 point = collider.bounds.ClosestPoint(from);
                float distance = Vector2.Distance(from, point);
                if (distance >= bestDistance)
                    continue;

                bestDistance = distance;
                bestPoint = point;
            }

            return bestPoint;
        }

        /// <summary>
        /// Distances under 0.01 count as visible. Hits on colliders belonging to players,
        /// projectiles or other bullets of this kind are ignored, and any remaining hit blocks
        /// sight.
        /// </summary>
        private static bool HasLineOfSight(Vector2 from, Vector2 to)
        {
            Vector2 delta = to - from;
            float distance = delta.magnitude;
            if (distance <= 0.01f)
                return true;

            RaycastHit2D[] hits = Physics2D.RaycastAll(from, delta / distance, distance, GetWallLayerMask());
            RaycastHit2D closestWall = new RaycastHit2D();
            float closestWallDistance = float.MaxValue;

            foreach (RaycastHit2D hit in hits)
            {
                Collider2D collider = hit.collider;
                if (collider == null)
                    continue;
                if (collider.GetComponentInParent<Player>() != null)
                    continue;
                if (collider.GetComponentInParent<ProjectileHit>() != null)
                    continue;
                if (collider.GetComponentInParent<OrionStarsBulletMono>() != null)
                    continue;

                if (hit.distance < closestWallDistance)
                {
                    closestWallDistance = hit.distance;
                    closestWall = hit;
                }
            }

            return closestWall.collider == null;
        }

        /// <summary>
        /// Looks ahead one frame's travel plus a 0.05 margin. For example, at speed 20 and 60 fps
        /// the ray reaches 0.333 + 0.05 ≈ 0.38 units. The out point defaults to the current
        /// position.
        /// </summary>
        private bool TryGetWallHitOnNextMove(Vector3 velocity, out Vector2 point)
        {
            point = transform.position;
            Vector2 direction = velocity;
            float speed = direction.magnitude;
            if (speed <= 0.01f)
                return false;

            float moveDistance = speed * Time.deltaTime + 0.05f;
            RaycastHit2D hit = GetFirstWallHit(transform.position, direction / speed, moveDistance);
            if (hit.collider == null)
                return false;

            point = hit.point;
            return true;
        }

        /// <summary>
        /// Uses the same filter as HasLineOfSight but returns the nearest wall. When nothing
        /// blocks, it returns a default hit whose collider is null.
        /// </summary>
        private static RaycastHit2D GetFirstWallHit(Vector2 from, Vector2 direction, float distance)
        {
            RaycastHit2D[] hits = Physics2D.RaycastAll(from, direction, distance, GetWallLayerMask());
            RaycastHit2D closestWall = new RaycastHit2D();
            float closestWallDistance = float.MaxValue;

            foreach (RaycastHit2D hit in hits)
            {
                Collider2D collider = hit.collider;
                if (collider == null)
                    continue;
                if (collider.GetComponentInParent<Player>() != null)
                    continue;
                if (collider.GetComponentInParent<ProjectileHit>() != null)
                    continue;
                if (collider.GetComponentInParent<OrionStarsBulletMono>() != null)
                    continue;

                if (hit.distance < closestWallDistance)
                {
                    closestWallDistance = hit.distance;
                    closestWall = hit;
                }
            }

            return closestWall;
        }

        /// <summary>
        /// If none of the three named layers exist, the mask falls back to every layer except the
        /// player layers. If those are missing too, the result is -1, which covers every layer and
        /// is recomputed on every call.
        /// </summary>
        private static int GetWallLayerMask()
        {
            if (wallLayerMask == -1)
            {
                wallLayerMask = LayerMask.GetMask("Default", "Obstacle", "IgnorePlayer");
                if (wallLayerMask == 0)
                    wallLayerMask = ~LayerMask.GetMask("Player", "PlayerObjectCollider");
            }

            return wallLayerMask;
        }

        /// <summary>
        /// Subtracts at least 1, or the whole current value if larger. A value of 0 becomes -1 and
        /// a value of 2 becomes 0. Only the first call takes effect.
        /// </summary>
        private void DisableProjectileGravity()
        {
            if (move == null || gravityAdjustment > 0)
                return;

            gravityAdjustment = Mathf.Max(1, move.simulateGravity);
            move.simulateGravity -= gravityAdjustment;
        }

        /// <summary>
        /// Offline play always has authority. Online, authority requires a PhotonView that IsMine.
        /// </summary>
        private bool HasProjectileAuthority()
        {
            if (PhotonNetwork.OfflineMode)
                return true;
            if (view == null)
                view = GetComponent<PhotonView>();
            return view != null && view.IsMine;
        }

        /// <summary>
        /// Builds a child object holding a trail, a ring shown while homing and a star shown once
        /// armed, all sharing one material. Both line shapes start hidden.
        /// </summary>
        private void CreateVisuals()
        {
            visualRoot = new GameObject("OrionStars_Visuals");
            visualRoot.transform.SetParent(transform);
            visualRoot.transform.localPosition = Vector3.zero;

            visualMaterial = new Material(Shader.Find("Sprites/Default"));

            flightTrail = visualRoot.AddComponent<TrailRenderer>();
            flightTrail.time = 0.6f;
            flightTrail.startWidth = 0.18f;
            flightTrail.endWidth = 0.013f;
            flightTrail.minVertexDistance = 0.04f;
            flightTrail.material = visualMaterial;

            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.95f, 1f, 1f), 0f),
                    new GradientColorKey(new Color(0.05f, 1f, 0.95f), 0.25f),
                    new GradientColorKey(new Color(0.00f, 0.35f, 1.00f), 0.65f),
                    new GradientColorKey(new Color(0.02f, 0.02f, 0.12f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.9f, 0.25f),
                    new GradientAlphaKey(0.45f, 0.7f),
                    new GradientAlphaKey(0f, 1f)
                });
            flightTrail.colorGradient = gradient;
            flightTrail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            flightTrail.receiveShadows = false;

            GameObject ringObject = new GameObject("OrionStars_HomingRing");
            ringRenderer = ringObject.AddComponent<LineRenderer>();
            ringRenderer.transform.SetParent(visualRoot.transform);
            ringRenderer.transform.localPosition = Vector3.zero;
            ringRenderer.useWorldSpace = false;
            ringRenderer.loop = true;
            // Ten star points alternate between an outer and an inner radius in
            // UpdateFlightVisual, giving five spikes.
            ringRenderer.positionCount = 22;
            ringRenderer.startWidth = 0.08f;
            ringRenderer.endWidth = 0.08f;
            ringRenderer.material = visualMaterial;
            ringRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ringRenderer.receiveShadows = false;

            GameObject rayObject = new GameObject("OrionStars_HomingRays");
            rayRenderer = rayObject.AddComponent<LineRenderer>();
            rayRenderer.transform.SetParent(visualRoot.transform);
            rayRenderer.transform.localPosition = Vector3.zero;
            rayRenderer.useWorldSpace = false;
            rayRenderer.loop = false;
            rayRenderer.positionCount = 10;
            rayRenderer.startWidth = 0.05f;
            rayRenderer.endWidth = 0.02f;
            rayRenderer.material = visualMaterial;
            rayRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rayRenderer.receiveShadows = false;

            SetArmedStarVisualActive(false);
            SetHomingCircleVisualActive(false);
        }

        /// <summary>
        /// Resets rotation so the shapes stay upright however the bullet turns. The pulse runs from
        /// 0 to 1 at 24 rad/s. The ring's radius swings between 0.42 and 0.82 as it spins at 6
        /// rad/s, while the star counter-spins at 3 rad/s with its inner points at 0.42 of the
        /// outer radius.
        /// </summary>
        private void UpdateFlightVisual()
        {
            if (visualRoot == null)
                return;
            visualRoot.transform.rotation = Quaternion.identity;

            if (ringRenderer == null || rayRenderer == null)
                return;

            float pulse = 0.5f + Mathf.Sin(Time.time * 24f) * 0.5f;
            float ringRadius = Mathf.Lerp(0.42f, 0.82f, pulse);
            Color ringColor = new Color(0.05f, 1f, 0.95f, Mathf.Lerp(0.3f, 0.9f, pulse));

            if (ringRenderer.enabled)
            {
                ringRenderer.startColor = ringColor;
                ringRenderer.endColor = ringColor;
                for (int i = 0; i < ringRenderer.positionCount; i++)
                {
                    float angle = (float)i / ringRenderer.positionCount * Mathf.PI * 2f + Time.time * 6f;
                    ringRenderer.SetPosition(i, new Vector3(Mathf.Cos(angle) * ringRadius, Mathf.Sin(angle) * ringRadius, 0f));
                }
            }

            if (rayRenderer.enabled)
            {
                rayRenderer.startColor = new Color(0.7f, 1f, 1f, ringColor.a);
                rayRenderer.endColor = new Color(0.05f, 1f, 0.95f, 0.05f);
                for (int i = 0; i < rayRenderer.positionCount; i++)
                {
                    float angle = (float)i / rayRenderer.positionCount * Mathf.PI * 2f - Time.time * 3f;
                    float outerRadius = Mathf.Lerp(0.28f, 0.45f, pulse);
                    float radius = i % 2 == 0 ? outerRadius : outerRadius * 0.42f;
                    rayRenderer.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
                }
            }
        }

        private void SetArmedStarVisualActive(bool active)
        {
            if (rayRenderer != null)
                rayRenderer.enabled = active;
        }

        private void SetHomingCircleVisualActive(bool active)
        {
            if (ringRenderer != null)
                ringRenderer.enabled = active;
        }

        /// <summary>
        /// Unhooks the reflect callback and gives back gravity unless homing completed. It destroys
        /// the visual root and the material made in CreateVisuals.
        /// </summary>
        private void OnDestroy()
        {
            if (reflect != null)
                reflect.reflectAction -= OnReflect;

            if (gravityAdjustment > 0 && !keepGravityDisabled && move != null)
            {
                move.simulateGravity += gravityAdjustment;
                gravityAdjustment = 0;
            }

            if (visualRoot != null)
                Destroy(visualRoot);
            if (visualMaterial != null)
                Destroy(visualMaterial);
        }
    }
}
