/*
 * Pulls a hooked player toward the hook owner and draws the hook's visuals. StartOrRefresh puts a
 * ScorpionPullEffect on the target. Each physics step, that effect overwrites the target's
 * velocity until the target arrives, time runs out or a player leaves play. On arrival or timeout,
 * the machine owning the target's view sends RPCs so every client snaps the target to one
 * position, adds stun and slow, and pins it briefly with ScorpionPullFinalizeLock. The chain and
 * kunai visuals share one lazily built material.
 */
using System.Collections.Generic;
using DalbeVel.Effects;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Per-target pull component. It lives on the pulled player's object, and only one pull per
    /// target is tracked in ActivePullByTarget.
    /// </summary>
    public class ScorpionPullEffect : MonoBehaviour
    {
        /// <summary>
        /// The pull ends after 1.1 seconds of fixed steps even if the target is still far away.
        /// </summary>
        private const float PULL_DURATION = 1.1f;
        private const float PULL_SPEED = 75f;
        private const float ARRIVAL_DISTANCE = 1.25f;
        /// <summary>
        /// Static map from target player ID to the pull ID currently driving that target, shared by
        /// every instance. An entry is removed only by the component whose ID it still holds.
        /// </summary>
        private static readonly Dictionary<int, int> ActivePullByTarget = new Dictionary<int, int>();
        private Player target;
        private int pullID = -1;
        private int ownerPlayerID = -1;
        private int targetPlayerID = -1;
        private float elapsed;

        /// <summary>
        /// A request that repeats the active pull ID for this target is ignored. A different ID
        /// replaces the existing component. If no player has the target ID, nothing happens.
        /// </summary>
        public static void StartOrRefresh(int ownerID, int targetID, int id)
        {
            Player targetPlayer = ScorpionHookMono.GetPlayerWithID(targetID);
            if (targetPlayer == null)
                return;

            ScorpionPullEffect existing = targetPlayer.gameObject.GetComponent<ScorpionPullEffect>();
            if (existing != null)
            {
                // A component with no matching dictionary entry counts as a different pull and is
                // replaced.
                if (ActivePullByTarget.TryGetValue(targetID, out int activeID) && activeID == id)
                    return;
                // Velocity is zeroed before replacing, so the old pull's speed does not carry into
                // the new one. Destroy is deferred to the end of the frame, so both components
                // exist briefly.
                existing.CancelPull();
                Destroy(existing);
            }

            ScorpionPullEffect effect = targetPlayer.gameObject.AddComponent<ScorpionPullEffect>();
            effect.Initialize(ownerID, targetID, id);
        }

        public void Initialize(int ownerID, int targetID, int id)
        {
            pullID = id;
            ownerPlayerID = ownerID;
            targetPlayerID = targetID;
            // The target is looked up once here, while the owner is looked up again every step.
            target = ScorpionHookMono.GetPlayerWithID(targetID);
            elapsed = 0f;
            // Overwriting the entry makes this the active pull. The replaced component's later
            // OnDestroy sees a different ID and leaves this entry alone.
            ActivePullByTarget[targetPlayerID] = pullID;
        }

        private void FixedUpdate()
        {
            Player owner = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
            // Losing either player cancels without finalizing, so no snap, stun or slow is sent.
            if (!IsActive(owner) || !IsActive(target))
            {
                CancelPull();
                Destroy(this);
                return;
            }
            // Where this machine doesn't own the target's view, the component removes itself.
            // Velocity is then driven only by the owning machine, or locally when offline, and
            // other clients get the result through RPCA_FinalizePull.
            if (!HasTargetAuthority())
            {
                Destroy(this);
                return;
            }

            elapsed += Time.fixedDeltaTime;
            // Points from target to owner. Converting to Vector2 drops z.
            Vector2 delta = owner.transform.position - target.transform.position;
            float distance = delta.magnitude;
            // Arrival within 1.25 units and timeout both end through StopTarget, which is the only
            // path that applies debuffs.
            if (elapsed >= PULL_DURATION || distance <= ARRIVAL_DISTANCE)
            {
                StopTarget();
                Destroy(this);
                return;
            }

            // The two-frame call is renewed every step, so it doesn't lapse while the pull runs.
            target.GetComponent<PlayerCollision>()?.IgnoreWallForFrames(2);
            // Speed decays linearly from 75 to 33.75. At elapsed 0.55 s the ratio is 0.5, giving
            // 75 − 41.25 × 0.5 = 54.375 units per second.
            Vector2 velocity = delta.normalized * Mathf.Lerp(PULL_SPEED, PULL_SPEED * 0.45f, elapsed / PULL_DURATION);
            // The same velocity is written to playerVel's "velocity" field by name and to the
            // Rigidbody2D, so neither source keeps the old motion.
            if (target.data.playerVel != null)
                target.data.playerVel.SetFieldValue("velocity", velocity);
            Rigidbody2D body = target.GetComponent<Rigidbody2D>();
            if (body != null)
                body.velocity = velocity;
        }

        /// <summary>
        /// Stops the target on the spot with no RPC and no debuffs. It acts only where
        /// HasTargetAuthority allows.
        /// </summary>
        private void CancelPull()
        {
            if (!HasTargetAuthority())
                return;
            if (target?.data?.playerVel != null)
                target.data.playerVel.SetFieldValue("velocity", Vector2.zero);
            Rigidbody2D body = target?.GetComponent<Rigidbody2D>();
            if (body != null)
                body.velocity = Vector2.zero;
        }

        /// <summary>
        /// Zeroes motion locally, then finalizes. Offline, it calls the RPC bodies directly.
        /// Online, only the owner of the target's view broadcasts, so each client receives one
        /// finalize and one debuff call.
        /// </summary>
        private void StopTarget()
        {
            if (target?.data?.playerVel != null)
                target.data.playerVel.SetFieldValue("velocity", Vector2.zero);
            target?.GetComponent<PlayerCollision>()?.IgnoreWallForFrames(5);
            Rigidbody2D body = target?.GetComponent<Rigidbody2D>();
            if (body != null)
                body.velocity = Vector2.zero;

            if (target != null)
            {
                Vector3 finalPosition = target.transform.position;
                if (PhotonNetwork.OfflineMode)
                {
                    RPCA_FinalizePull(targetPlayerID, finalPosition.x, finalPosition.y, finalPosition.z);
                    // Stun is fixed at 1 second and slow at 0.3 for every pull.
                    RPCA_ApplyScorpionDebuffs(targetPlayerID, 1f, 0.3f);
                    return;
                }
                if (target.data?.view != null && target.data.view.IsMine)
                {
                    NetworkingManager.RPC(typeof(ScorpionPullEffect), nameof(RPCA_FinalizePull),
                        targetPlayerID, finalPosition.x, finalPosition.y, finalPosition.z);
                    NetworkingManager.RPC(typeof(ScorpionPullEffect), nameof(RPCA_ApplyScorpionDebuffs),
                        targetPlayerID, 1f, 0.3f);
                }
            }
        }

        private static bool IsActive(Player p)
        {
            // Counts a player as active only when it exists, has data, is playing and isn't dead.
            return p != null && p.data != null && p.data.isPlaying && !p.data.dead;
        }

        private bool HasTargetAuthority()
        {
            // Offline, this is always true. Online, it is also true when the target or its view is
            // missing, which lets cleanup still run.
            if (PhotonNetwork.OfflineMode)
                return true;
            return target?.data?.view == null || target.data.view.IsMine;
        }

        [UnboundRPC]
        public static void RPCA_FinalizePull(int targetPlayerID, float x, float y, float z)
        {
            Player player = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
            if (player == null || player.data == null)
                return;
            player.GetComponent<PlayerCollision>()?.IgnoreWallForFrames(5);

            Vector3 finalPosition = new Vector3(x, y, z);
            Rigidbody2D body = player.GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.velocity = Vector2.zero;
                body.position = new Vector2(x, y);
            }

            player.transform.position = finalPosition;
            if (player.data.playerVel != null)
                player.data.playerVel.SetFieldValue("velocity", Vector2.zero);

            ScorpionPullFinalizeLock existing = player.gameObject.GetComponent<ScorpionPullFinalizeLock>();
            // An existing lock is reused, so a second finalize restarts its timer instead of
            // stacking components.
            if (existing == null)
                existing = player.gameObject.AddComponent<ScorpionPullFinalizeLock>();
            existing.Initialize(targetPlayerID, finalPosition);
        }

        [UnboundRPC]
        public static void RPCA_ApplyScorpionDebuffs(int targetPlayerID, float stunDuration, float slowAmount)
        {
            Player player = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
            if (player == null || player.data == null)
                return;

            if (stunDuration > 0f && player.data.stunHandler != null)
                player.data.stunHandler.AddStun(stunDuration);

            if (slowAmount > 0f && player.data.stats != null)
            {
                // Offline, the slow is applied directly. Online, only the client owning the
                // target's view sends RPCA_AddSlow to all, so the slow is added once rather than
                // once per receiving client.
                if (PhotonNetwork.OfflineMode)
                {
                    player.data.stats.RPCA_AddSlow(slowAmount, false);
                    return;
                }
                if (player.data.view != null && player.data.view.IsMine)
                {
                    player.data.view.RPC("RPCA_AddSlow", RpcTarget.All, slowAmount, false);
                }
            }
        }

        private void OnDestroy()
        {
            // Removes the entry only when it still names this pull, so destroying a replaced
            // component keeps its successor's registration.
            if (targetPlayerID >= 0
                && ActivePullByTarget.TryGetValue(targetPlayerID, out int activeID)
                && activeID == pullID)
                ActivePullByTarget.Remove(targetPlayerID);
        }
    }

    /// <summary>
    /// After a pull, re-pins the player to the final position with zero velocity on every fixed
    /// step for 0.25 s, so leftover motion can't move it off the agreed spot.
    /// </summary>
    public class ScorpionPullFinalizeLock : MonoBehaviour
    {
        private const float Duration = 0.25f;
        private int targetPlayerID = -1;
        private Vector3 finalPosition;
        private float remaining;

        public void Initialize(int targetID, Vector3 position)
        {
            targetPlayerID = targetID;
            finalPosition = position;
            // With a 0.02 s fixed step, the pin is applied here and then on 12 more steps before
            // removal.
            remaining = Duration;
            Apply();
        }

        private void FixedUpdate()
        {
            remaining -= Time.fixedDeltaTime;
            if (remaining <= 0f)
            {
                Destroy(this);
                return;
            }
            Apply();
        }

        private void Apply()
        {
            Player player = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
            // A missing or dead player is skipped, but the countdown continues and the lock still
            // expires.
            if (player == null || player.data == null || player.data.dead)
                return;
            player.GetComponent<PlayerCollision>()?.IgnoreWallForFrames(2);
            Rigidbody2D body = player.GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.velocity = Vector2.zero;
                body.position = new Vector2(finalPosition.x, finalPosition.y);
            }
            player.transform.position = finalPosition;
            if (player.data.playerVel != null)
                player.data.playerVel.SetFieldValue("velocity", Vector2.zero);
        }
    }

    /// <summary>
    /// Lazily creates one material and one sprite shared by the Scorpion effects. Prewarm forces
    /// both to be created up front.
    /// </summary>
    internal static class ScorpionVisualResources
    {
        private static Material sharedMaterial;
        private static Sprite squareSprite;

        public static Material SharedMaterial
        {
            get
            {
                if (sharedMaterial == null)
                    sharedMaterial = new Material(Shader.Find("Sprites/Default"));
                return sharedMaterial;
            }
        }

        public static Sprite SquareSprite
        {
            get
            {
                if (squareSprite == null)
                {
                    Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    texture.SetPixel(0, 0, Color.white);
                    texture.Apply();
                    // A 1×1 white texture at 32 pixels per unit gives a sprite 1/32 unit wide,
                    // centered on its pivot, that takes its color from the renderer's tint.
                    squareSprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 32f);
                }
                return squareSprite;
            }
        }

        public static void Prewarm()
        {
            // The discards only trigger the lazy getters.
            _ = SharedMaterial;
            _ = SquareSprite;
        }
    }

    /// <summary>
    /// Draws a wavy yellow chain with a dark shadow from the owner to either a hook projectile or a
    /// pulled player. When the link ends, it plays one of three 0.35 s detach animations and
    /// destroys itself.
    /// </summary>
    public class ScorpionChainVisual : MonoBehaviour
    {
        private const int CurveSegments = 12;
        private static readonly Color YELLOW = new Color(1f, 0.82f, 0.08f, 1f);
        private static readonly Color BLACK = new Color(0.02f, 0.018f, 0.01f, 1f);
        /// <summary>
        /// Maps hook projectile IDs to their chains so hook events can find them. Chains that
        /// target a player are never added.
        /// </summary>
        private static readonly Dictionary<int, ScorpionChainVisual> ProjectileChains = new Dictionary<int, ScorpionChainVisual>();

        private int ownerID;
        /// <summary>
        /// Holds a player ID when targetIsPlayer is true, and a hook projectile ID otherwise.
        /// </summary>
        private int targetOrProjectileID;
        private bool targetIsPlayer;
        private LineRenderer chain;
        private LineRenderer shadow;
        private float detachedTimer;
        private float lifeTimer;
        private bool detached;
        /// <summary>
        /// Detach modes: retract slides the end back to the start, collapse slides the start to the
        /// end, and neither moves the whole line along detachedDirection.
        /// </summary>
        private bool detachedRetract;
        private bool detachedCollapseToEnd;
        private Vector3 detachedDirection;
        private Vector3 detachedStart;
        private Vector3 detachedEnd;
        /// <summary>
        /// The last drawn endpoints, used as the starting shape for a detach animation.
        /// </summary>
        private Vector3 lastStart;
        private Vector3 lastEnd;
        private bool hasLastLine;
        /// <summary>
        /// Stays −1 once the chain is out of ProjectileChains, so OnDestroy doesn't remove another
        /// chain's entry.
        /// </summary>
        private int projectileHookID = -1;

        public static ScorpionChainVisual Create(int ownerPlayerID, int targetOrProjectileID, bool targetIsPlayer)
        {
            GameObject obj = new GameObject(targetIsPlayer ? "ScorpionPullChain" : "ScorpionProjectileChain");
            ScorpionChainVisual visual = obj.AddComponent<ScorpionChainVisual>();
            visual.Initialize(ownerPlayerID, targetOrProjectileID, targetIsPlayer);
            return visual;
        }

        public void Initialize(int ownerPlayerID, int id, bool isPlayer)
        {
            ownerID = ownerPlayerID;
            targetOrProjectileID = id;
            targetIsPlayer = isPlayer;

            projectileHookID = isPlayer ? -1 : id;
            if (!isPlayer)
                ProjectileChains[id] = this;

            // The shadow is wider (0.18 vs 0.08) and sorted one below the chain, so it shows as a
            // dark border around the yellow line.
            shadow = CreateLine("ScorpionChainShadow", BLACK, 0.18f, 44);
            chain = CreateLine("ScorpionChain", YELLOW, 0.08f, 45);
        }

        /// <summary>
        /// When a hook hits a player, the chain switches from following the projectile to following
        /// that player. Resetting lifeTimer makes the 1.1 s player timeout count from the hit.
        /// </summary>
        public static void RetargetHookToPlayer(int hookID, int targetPlayerID)
        {
            if (!ProjectileChains.TryGetValue(hookID, out ScorpionChainVisual visual) || visual == null)
                return;

            ProjectileChains.Remove(hookID);
            visual.projectileHookID = -1;
            visual.targetOrProjectileID = targetPlayerID;
            visual.targetIsPlayer = true;
            visual.lifeTimer = 0f;
        }

        /// <summary>
        /// Ends a projectile chain at an impact point with the collapse animation. An unknown hook
        /// ID, or one already moved to a player, does nothing.
        /// </summary>
        public static void DetachFromHook(int hookID, Vector3 impactPoint, Vector3 direction)
        {
            if (!ProjectileChains.TryGetValue(hookID, out ScorpionChainVisual visual) || visual == null)
                return;
            ProjectileChains.Remove(hookID);
            visual.projectileHookID = -1;
            visual.DetachToEnd(impactPoint, direction);
        }

        private LineRenderer CreateLine(string name, Color color, float width, int order)
        {
            GameObject lineObj = new GameObject(name);
            // useWorldSpace keeps its default here, so points are world positions wherever the
            // parent sits.
            lineObj.transform.SetParent(transform, false);
            LineRenderer line = lineObj.AddComponent<LineRenderer>();
            line.material = ScorpionVisualResources.SharedMaterial;
            line.positionCount = CurveSegments;
            line.startWidth = width;
            line.endWidth = width;
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = order;
            return line;
        }

        private void Update()
        {
            Player owner = ScorpionHookMono.GetPlayerWithID(ownerID);
            Transform target = GetTargetTransform();
            // If the owner or target disappears before a detach, a chain never drawn is destroyed
            // at once. Otherwise it retracts from the last drawn line.
            if (!detached && (owner == null || target == null || owner.data == null || owner.data.dead))
            {
                if (!hasLastLine)
                {
                    Destroy(gameObject);
                    return;
                }
                detached = true;
                detachedRetract = true;
                detachedTimer = 0f;
                detachedStart = lastStart;
                detachedEnd = lastEnd;
                // Direction falls back to +x when the last line is almost zero length.
                detachedDirection = (detachedEnd - detachedStart).sqrMagnitude > 0.001f
                    ? (detachedEnd - detachedStart).normalized
                    : Vector3.right;
            }

            if (detached)
            {
                detachedTimer += Time.deltaTime;
                const float EffectDuration = 0.35f;
                float progress = Mathf.Clamp01(detachedTimer / EffectDuration);
                if (detachedRetract)
                {
                    // The end moves back toward the start. At progress 0.5, the line is half
                    // length with alpha 0.5.
                    DrawChain(detachedStart, Vector3.Lerp(detachedEnd, detachedStart, progress), 1f - progress);
                }
                else if (detachedCollapseToEnd)
                {
                    DrawChain(Vector3.Lerp(detachedStart, detachedEnd, progress), detachedEnd, 1f - progress);
                }
                else
                {
                    // The line travels at 120 units per second, reaching 42 units at 0.35 s, while
                    // alpha fades from 0.35 to 0.
                    Vector3 offset = detachedDirection * 120f * detachedTimer;
                    DrawChain(detachedStart + offset, detachedEnd + offset, (1f - progress) * 0.35f);
                }
                if (progress >= 1f)
                    Destroy(gameObject);
                return;
            }

            lifeTimer += Time.deltaTime;
            // The owner is non-null here because the missing-owner case already detached above. A
            // hook 50 or more units away makes the chain fly off instead of retracting.
            if (!targetIsPlayer && Vector3.Distance(owner.transform.position, target.position) >= 50f)
            {
                Detach(false, (target.position - owner.transform.position).normalized);
                return;
            }
            // Projectile chains retract after 1.45 s. Player chains retract after 1.1 s, the same
            // as the pull duration.
            if (!targetIsPlayer && lifeTimer >= 1.45f)
            {
                Detach(true, (target.position - owner.transform.position).normalized);
                return;
            }
            if (targetIsPlayer && lifeTimer >= 1.1f)
            {
                Detach(true, (target.position - owner.transform.position).normalized);
                return;
            }
            DrawChain(owner.transform.position, target.position, 1f);
        }

        private Transform GetTargetTransform()
        {
            if (targetIsPlayer)
            {
                Player player = ScorpionHookMono.GetPlayerWithID(targetOrProjectileID);
                return player != null ? player.transform : null;
            }
            return ScorpionHookProjectile.GetHookTransform(targetOrProjectileID);
        }

        private void Detach(bool retract, Vector3 direction)
        {
            if (detached)
                return;
            detached = true;
            detachedRetract = retract;
            detachedCollapseToEnd = false;
            detachedTimer = 0f;
            // Without a drawn line, the chain falls back to this object's position and a one-unit
            // segment along the direction.
            detachedStart = hasLastLine ? lastStart : transform.position;
            detachedEnd = hasLastLine ? lastEnd : detachedStart + direction;
            if (direction.sqrMagnitude <= 0.001f)
                direction = (detachedEnd - detachedStart).sqrMagnitude > 0.001f ? detachedEnd - detachedStart : Vector3.right;
            detachedDirection = direction.normalized;
        }

        private void DetachToEnd(Vector3 impactPoint, Vector3 direction)
        {
            if (detached)
                return;
            detached = true;
            detachedRetract = false;
            detachedCollapseToEnd = true;
            detachedTimer = 0f;
            detachedStart = hasLastLine ? lastStart : transform.position;
            detachedEnd = impactPoint;
            if (direction.sqrMagnitude <= 0.001f)
                direction = (detachedEnd - detachedStart).sqrMagnitude > 0.001f ? detachedEnd - detachedStart : Vector3.right;
            detachedDirection = direction.normalized;
        }

        /// <summary>
        /// Records the endpoints for later detaches. It then places 12 evenly spaced points on the
        /// segment, each pushed sideways by a moving sine wave. The wave's amplitude itself swings
        /// between −0.08 and 0.08 over time.
        /// </summary>
        private void DrawChain(Vector3 start, Vector3 end, float alpha)
        {
            lastStart = start;
            lastEnd = end;
            hasLastLine = true;
            Vector3[] points = new Vector3[CurveSegments];
            Vector3 delta = end - start;
            Vector3 normal = delta.sqrMagnitude > 0.001f
                ? Vector3.Cross(delta.normalized, Vector3.forward)
                : Vector3.up;
            float waveScale = Mathf.Sin(Time.time * 22f) * 0.08f;
            for (int i = 0; i < points.Length; i++)
            {
                // p runs from 0 at the start to 1 at the end, and p × 10 puts five full waves
                // along the length.
                float p = i / (float)(points.Length - 1);
                float wave = Mathf.Sin((p * 10f + Time.time * 12f) * Mathf.PI);
                points[i] = Vector3.Lerp(start, end, p) + normal * wave * waveScale;
            }
            shadow.SetPositions(points);
            chain.SetPositions(points);
            // The shadow stays slightly more transparent than the chain at every alpha.
            Color shadowColor = new Color(BLACK.r, BLACK.g, BLACK.b, alpha * 0.9f);
            shadow.startColor = shadow.endColor = shadowColor;
            Color yellow = new Color(YELLOW.r, YELLOW.g, YELLOW.b, alpha);
            chain.startColor = chain.endColor = yellow;
        }

        private void OnDestroy()
        {
            // An entry is removed only if it still points to this instance.
            if (projectileHookID >= 0
                && ProjectileChains.TryGetValue(projectileHookID, out ScorpionChainVisual visual)
                && visual == this)
            {
                ProjectileChains.Remove(projectileHookID);
            }
        }
    }

    /// <summary>
    /// Draws a pulsing yellow kunai shape with a dark outline as children of a projectile. The
    /// points are in local space, so the shape moves with the projectile.
    /// </summary>
    public class ScorpionKunaiVisual : MonoBehaviour
    {
        private static readonly Color YELLOW = new Color(1f, 0.82f, 0.08f, 1f);
        private static readonly Color BLACK = new Color(0.02f, 0.018f, 0.01f, 1f);
        private LineRenderer blade;
        private LineRenderer outline;
        private Vector2 direction;

        /// <summary>
        /// A projectile that already has the visual keeps it and only gets a new direction. A null
        /// projectile is ignored.
        /// </summary>
        public static void Attach(Transform projectile, Vector2 dir)
        {
            if (projectile == null)
                return;
            ScorpionKunaiVisual visual = projectile.gameObject.GetComponent<ScorpionKunaiVisual>();
            if (visual == null)
                visual = projectile.gameObject.AddComponent<ScorpionKunaiVisual>();
            visual.direction = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector2.right;
            visual.Setup();
        }

        private void Setup()
        {
            // Lines are created only once, so repeated Attach calls don't duplicate them.
            if (blade != null)
                return;
            outline = CreateBlade("ScorpionKunaiOutline", BLACK, 0.22f, 53);
            blade = CreateBlade("ScorpionKunaiBlade", YELLOW, 0.12f, 54);
        }

        private LineRenderer CreateBlade(string name, Color color, float width, int order)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(transform, false);
            LineRenderer line = obj.AddComponent<LineRenderer>();
            line.material = ScorpionVisualResources.SharedMaterial;
            line.useWorldSpace = false;
            // Four points form an open path: tip, one side, tail, then the other side.
            line.positionCount = 4;
            line.startWidth = width;
            line.endWidth = width;
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = order;
            return line;
        }

        private void Update()
        {
            Vector3 d = new Vector3(direction.x, direction.y, 0f);
            if (d.sqrMagnitude < 0.001f)
                d = transform.right;
            d.Normalize();
            Vector3 normal = Vector3.Cross(d, Vector3.forward).normalized;
            // The pulse changes only the tip, stretching it from 0.506 to 0.594 units about 4.8
            // times per second.
            float pulse = 1f + Mathf.Sin(Time.time * 30f) * 0.08f;
            Vector3[] points =
            {
                d * 0.55f * pulse,
                normal * 0.22f - d * 0.12f,
                -d * 0.42f,
                -normal * 0.22f - d * 0.12f,
            };
            outline?.SetPositions(points);
            blade?.SetPositions(points);
        }

        private void OnDestroy()
        {
        }
    }
}
