/*
 * Manages networked proximity mines. A static registry tracks every live mine by mine ID and by
 * owner. The static methods Place, Deactivate, Freeze and SyncTransform act on a mine by its ID,
 * so every client can apply the same change. Each mine is a Rigidbody2D that only the client
 * chosen by ShouldApplyDamage simulates; that client streams its transform to the others, which
 * follow it kinematically with short extrapolation. Once armed, the authority asks for the mine to
 * be frozen and then checks each frame for a living player in range and in sight, sending the
 * explosion request to BombermanMono (called directly when offline). The visuals are built from
 * child sprites, line rings and sparks; after VisibleDuration they fade and stay shown only on the
 * owner's client, or on every client offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using UnboundLib;

namespace DalbeVel.Cards
{
    /// <summary>
    /// One component per placed mine, added and initialised only through Place, which also
    /// registers it in both static dictionaries.
    /// </summary>
    public class BombermanMine : MonoBehaviour
    {
        /// <summary>
        /// Live mines keyed by mine ID. Deactivate skips an entry whose component is already
        /// destroyed, so such an entry stays until RemoveMine or ClearAllLocal drops it.
        /// </summary>
        private static readonly Dictionary<int, BombermanMine> MinesById = new Dictionary<int, BombermanMine>();
        /// <summary>
        /// Mine IDs per owner in placement order, so index 0 is the oldest mine. RemoveMine deletes
        /// an owner's entry once its list is empty.
        /// </summary>
        private static readonly Dictionary<int, List<int>> MinesByOwner = new Dictionary<int, List<int>>();

        /// <summary>
        /// Mines allowed for one Bomberman card; GetMineLimit adds this amount again for each
        /// further copy.
        /// </summary>
        public const int BaseMaxMines = 3;
        /// <summary>
        /// An armed mine fires when a player's nearest enabled collider bounds come within this
        /// distance. The same value is used for the radius of the static danger ring.
        /// </summary>
        public const float TriggerRadius = 2f;
        public const float ExplosionRadius = 2f;
        /// <summary>
        /// Seconds of age before the mine arms, after which the authority requests a freeze.
        /// </summary>
        public const float ArmDelay = 2f;
        /// <summary>
        /// Seconds of age after which the mine fades and stays shown only on the owner's client.
        /// </summary>
        public const float VisibleDuration = 5f;
        /// <summary>
        /// The authority removes a mine once it is farther than this from the origin on either
        /// axis.
        /// </summary>
        private const float OutOfBoundsLimit = 80f;
        private const float MaxVelocity = 8f;
        /// <summary>
        /// Minimum seconds between transform syncs, so at most 20 syncs per second per mine.
        /// </summary>
        private const float SyncInterval = 0.05f;
        /// <summary>
        /// The large mass means other dynamic bodies barely push the mine on contact.
        /// </summary>
        private const float PhysicsMass = 1000f;
        /// <summary>
        /// Speed of the initial toss along transform.up. A new GameObject has identity rotation, so
        /// the toss points straight up in world space.
        /// </summary>
        private const float DropVelocity = 5f;
        /// <summary>
        /// Used when the owner has no gun at all, and as the base damage when the gun's first
        /// projectile has no ProjectileHit.
        /// </summary>
        private const float DefaultBulletDamage = 55f;
        /// <summary>
        /// CreateSprite multiplies both the local offset and the scale of each part by this factor.
        /// For example, the body's 0.5 scale becomes 0.56.
        /// </summary>
        private const float MineVisualScale = 1.12f;

        /// <summary>
        /// Lazily created and shared by every mine's renderers, rings and particles; it is never
        /// destroyed here.
        /// </summary>
        private static Material sharedMaterial;
        private static Sprite squareSprite;
        private static Sprite circleSprite;

        private int ownerPlayerID;
        private int mineID;
        private float age;
        private bool armed;
        /// <summary>
        /// Set once an explosion is requested; Update returns at its first check from then on, so
        /// the mine neither sends nor triggers again.
        /// </summary>
        private bool triggered;
        /// <summary>
        /// Set once VisibleDuration is reached; from then on UpdateVisuals only drives the owner
        /// marker.
        /// </summary>
        private bool hidden;
        /// <summary>
        /// Set by FreezeAt on each client that applies the freeze. It stops the authority from
        /// sending syncs and the others from applying them.
        /// </summary>
        private bool frozen;
        /// <summary>
        /// Keeps the authority from sending a second freeze request while the first is still
        /// pending.
        /// </summary>
        private bool freezeRequested;
        /// <summary>
        /// Fixed at creation by ConfigurePhysicsAuthority and not updated afterwards.
        /// </summary>
        private bool hasPhysicsAuthority;
        /// <summary>
        /// Both timers start at zero, so the first Update refreshes collision ignores and may send
        /// a sync at once.
        /// </summary>
        private float syncTimer;
        private float collisionRefreshTimer;
        /// <summary>
        /// Last values actually sent; SyncMineTransform compares against them to skip sends that
        /// would barely change anything.
        /// </summary>
        private float lastSyncedRotation;
        private Vector2 lastSyncedPosition;
        /// <summary>
        /// The fields below hold the latest remote sync. hasSyncTarget keeps smoothing from pulling
        /// the mine toward a default zero target before any sync has arrived.
        /// </summary>
        private bool hasSyncTarget;
        private float targetSyncedRotation;
        private Vector2 targetSyncedPosition;
        private float targetSyncedAngularVelocity;
        private float lastSyncReceiveTime;
        private Vector2 targetSyncedVelocity;
        private Rigidbody2D rb;
        private CircleCollider2D mineCollider;
        private SpriteRenderer shadow;
        private SpriteRenderer outline;
        private SpriteRenderer body;
        private SpriteRenderer shine;
        private SpriteRenderer cap;
        private SpriteRenderer core;
        private SpriteRenderer antenna;
        private readonly List<SpriteRenderer> spikes = new List<SpriteRenderer>();
        private LineRenderer radiusRing;
        private LineRenderer pulseRing;
        private ParticleSystem armingParticles;
        /// <summary>
        /// Read only by CreateArmingParticles, so it must be set before CreateVisuals runs.
        /// </summary>
        private Color ownerColor;

        /// <summary>
        /// Creates mine mineID for an owner at the given position on this client. A second call
        /// with an ID already registered is ignored, so a repeated call cannot spawn a duplicate.
        /// </summary>
        public static void Place(int ownerPlayerID, int mineID, Vector2 position)
        {
            if (MinesById.ContainsKey(mineID)) return;

            List<int> ownedMines;
            if (!MinesByOwner.TryGetValue(ownerPlayerID, out ownedMines))
            {
                ownedMines = new List<int>();
                MinesByOwner[ownerPlayerID] = ownedMines;
            }

            // Evicts the oldest mines, with the disarm effect, until there is room. For example,
            // with one card the limit is 3; if 3 mines exist, the oldest is removed and the count
            // drops to 2. Because the limit is never below 3, the loop always leaves at least two
            // IDs, so the owner's list stays registered.
            int mineLimit = GetMineLimit(ownerPlayerID);
            while (ownedMines.Count >= mineLimit)
            {
                // Deactivate removes this ID from ownedMines through RemoveMine, which is what
                // lets the loop make progress.
                int oldestMineID = ownedMines[0];
                Deactivate(oldestMineID, true);
            }

            GameObject mineObject = new GameObject("BombermanMine");
            mineObject.transform.position = new Vector3(position.x, position.y, 0f);
            BombermanMine mine = mineObject.AddComponent<BombermanMine>();
            // Initialize runs before registration, so the mine is fully built once other code can
            // find it by ID.
            mine.Initialize(ownerPlayerID, mineID);

            MinesById[mineID] = mine;
            ownedMines.Add(mineID);
        }

        /// <summary>
        /// Removes mine mineID from the registry and destroys it, optionally spawning the disarm
        /// effect. Unknown or already-destroyed IDs are ignored.
        /// </summary>
        public static void Deactivate(int mineID, bool showEffect)
        {
            BombermanMine mine;
            if (!MinesById.TryGetValue(mineID, out mine) || mine == null) return;

            // The position is read before destruction so that the effect appears where the mine
            // was.
            Vector2 position = mine.transform.position;
            RemoveMine(mineID);
            UnityEngine.Object.Destroy(mine.gameObject);
            if (showEffect)
            {
                BombermanDisarmEffect.Create(position);
            }
        }

        /// <summary>
        /// Pins mine mineID at the given position on this client; unknown IDs are ignored.
        /// </summary>
        public static void Freeze(int mineID, Vector2 position)
        {
            BombermanMine mine;
            if (!MinesById.TryGetValue(mineID, out mine) || mine == null) return;

            mine.FreezeAt(position);
        }

        /// <summary>
        /// Passes a received transform to the mine. ApplySyncedTransform ignores it on the
        /// authority and once the mine is frozen.
        /// </summary>
        public static void SyncTransform(int mineID, Vector2 position, float rotation, Vector2 velocity, float angularVelocity)
        {
            BombermanMine mine;
            if (!MinesById.TryGetValue(mineID, out mine) || mine == null) return;

            mine.ApplySyncedTransform(position, rotation, velocity, angularVelocity);
        }

        /// <summary>
        /// Drops mineID from both dictionaries even when its component is already destroyed, then
        /// destroys the object if it still exists.
        /// </summary>
        public static void RemoveMine(int mineID)
        {
            BombermanMine mine;
            if (!MinesById.TryGetValue(mineID, out mine)) return;

            MinesById.Remove(mineID);

            List<int> ownedMines;
            if (MinesByOwner.TryGetValue(mine.ownerPlayerID, out ownedMines))
            {
                ownedMines.Remove(mineID);
                if (ownedMines.Count == 0)
                {
                    MinesByOwner.Remove(mine.ownerPlayerID);
                }
            }

            // Unity's null check, which is false for a destroyed component, so a mine that is
            // already gone is not destroyed again.
            if (mine != null)
            {
                UnityEngine.Object.Destroy(mine.gameObject);
            }
        }

        /// <summary>
        /// Iterates a copy of the list because each Deactivate removes an entry from the list being
        /// walked.
        /// </summary>
        public static void ClearOwner(int ownerPlayerID, bool showEffect)
        {
            List<int> ownedMines;
            if (!MinesByOwner.TryGetValue(ownerPlayerID, out ownedMines)) return;

            foreach (int mineID in ownedMines.ToArray())
            {
                Deactivate(mineID, showEffect);
            }
        }

        /// <summary>
        /// Removes every mine on this client without effects. The final Clear calls also drop
        /// entries whose component was already destroyed, which Deactivate skips.
        /// </summary>
        public static void ClearAllLocal()
        {
            foreach (int mineID in MinesById.Keys.ToArray())
            {
                Deactivate(mineID, false);
            }

            MinesById.Clear();
            MinesByOwner.Clear();
        }

        /// <summary>
        /// Linear search by playerID; returns null when the manager or its list is missing, or when
        /// no player matches.
        /// </summary>
        public static Player GetPlayer(int playerID)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return null;

            return PlayerManager.instance.players.FirstOrDefault(p => p != null && p.playerID == playerID);
        }

        /// <summary>
        /// Decides which client simulates a mine and applies its damage. Offline it is always this
        /// client; otherwise it is the client owning the player's PhotonView, or the master client
        /// when that player or view cannot be found.
        /// </summary>
        public static bool ShouldApplyDamage(int ownerPlayerID)
        {
            if (PhotonNetwork.OfflineMode) return true;

            Player owner = GetPlayer(ownerPlayerID);
            if (owner == null || owner.data == null || owner.data.view == null)
            {
                return PhotonNetwork.IsMasterClient;
            }

            return owner.data.view.IsMine;
        }

        /// <summary>
        /// Mine damage equals the damage of the owner's first projectile times the gun's damage
        /// multiplier. For example, 55 × 1.5 = 82.5. With no gun the result is 55, with no
        /// multiplier applied.
        /// </summary>
        public static float GetOwnerBulletDamage(Player owner)
        {
            var gun = owner != null && owner.data != null && owner.data.weaponHandler != null
                ? owner.data.weaponHandler.gun
                : null;
            if (gun == null) return DefaultBulletDamage;

            float baseBulletDamage = DefaultBulletDamage;
            if (gun.projectiles != null && gun.projectiles.Length > 0 && gun.projectiles[0] != null &&
                gun.projectiles[0].objectToSpawn != null)
            {
                ProjectileHit projectileHit = gun.projectiles[0].objectToSpawn.GetComponent<ProjectileHit>();
                if (projectileHit != null)
                {
                    baseBulletDamage = projectileHit.damage;
                }
            }

            return baseBulletDamage * gun.damage;
        }

        /// <summary>
        /// Returns the smallest of two distances: to the player's transform, and to the bounds of
        /// each enabled collider in the player's children. A null player gives float.MaxValue,
        /// which never passes a range check.
        /// </summary>
        public static float GetDistanceToPlayer(Vector2 position, Player player)
        {
            if (player == null) return float.MaxValue;

            float bestDistance = Vector2.Distance(position, player.transform.position);
            foreach (Collider2D collider in player.GetComponentsInChildren<Collider2D>())
            {
                if (collider == null || !collider.enabled)
                {
                    continue;
                }

                // Bounds are axis-aligned boxes, so a point inside one gives a distance of 0, and
                // a rotated collider can measure closer than its real shape.
                Vector2 closestPoint = collider.bounds.ClosestPoint(position);
                float colliderDistance = Vector2.Distance(position, closestPoint);
                if (colliderDistance < bestDistance)
                {
                    bestDistance = colliderDistance;
                }
            }

            return bestDistance;
        }

        /// <summary>
        /// The limit grows by BaseMaxMines for each Bomberman card beyond the first. Zero or one
        /// card gives 3, two cards give 6 and three give 9. Cards are matched by exact cardName,
        /// and a missing owner or card list falls back to 3.
        /// </summary>
        public static int GetMineLimit(int ownerPlayerID)
        {
            Player owner = GetPlayer(ownerPlayerID);
            if (owner == null || owner.data == null || owner.data.currentCards == null) return BaseMaxMines;

            int bombermanCount = owner.data.currentCards.Count(card => card != null && card.cardName == "Bomberman");
            return BaseMaxMines + Mathf.Max(0, bombermanCount - 1) * BaseMaxMines;
        }

        /// <summary>
        /// Aims the sight check at the nearest collider-bounds point used by GetDistanceToPlayer,
        /// falling back to the player's transform, so the ray targets the same spot that passed the
        /// range test.
        /// </summary>
        public static bool HasLineOfSight(Vector2 from, Player player)
        {
            if (player == null) return false;

            Vector2 targetPoint = player.transform.position;
            float bestDistance = Vector2.Distance(from, targetPoint);
            foreach (Collider2D collider in player.GetComponentsInChildren<Collider2D>())
            {
                if (collider == null || !collider.enabled)
                {
                    continue;
                }

                Vector2 closestPoint = collider.bounds.ClosestPoint(from);
                float colliderDistance = Vector2.Distance(from, closestPoint);
                if (colliderDistance < bestDistance)
                {
                    bestDistance = colliderDistance;
                    targetPoint = closestPoint;
                }
            }

            return HasLineOfSight(from, targetPoint);
        }

        /// <summary>
        /// Casts one ray on the wall mask and reports sight as blocked by the nearest hit that
        /// belongs to neither a player nor a mine.
        /// </summary>
        private static bool HasLineOfSight(Vector2 from, Vector2 to)
        {
            Vector2 direction = to - from;
            float distance = direction.magnitude;
            // Points closer than this count as in sight; this also avoids normalising a near-zero
            // direction.
            if (distance <= 0.01f) return true;

            RaycastHit2D[] hits = Physics2D.RaycastAll(
                from,
                direction / distance,
                distance,
                GetWallLayerMask());

            // RaycastAll does not promise any order, so the hits are sorted to find the first real
            // obstacle. Player and mine hits are skipped so they never block sight.
            foreach (RaycastHit2D hit in hits.OrderBy(hit => hit.distance))
            {
                Collider2D collider = hit.collider;
                if (collider == null) continue;
                if (collider.GetComponentInParent<Player>() != null) continue;
                if (collider.GetComponentInParent<BombermanMine>() != null) continue;

                return false;
            }

            return true;
        }

        private static int GetWallLayerMask()
        {
            // GetMask returns 0 when none of the named layers exist. In that case the mask falls
            // back to every layer except the player layers.
            int mask = LayerMask.GetMask("Default", "Obstacle", "IgnorePlayer");
            if (mask == 0)
            {
                mask = ~LayerMask.GetMask("Player", "PlayerObjectCollider");
            }
            return mask;
        }

        private static Material SharedMaterial
        {
            get
            {
                if (sharedMaterial == null)
                {
                    sharedMaterial = new Material(Shader.Find("Sprites/Default"));
                }
                return sharedMaterial;
            }
        }

        /// <summary>
        /// A single white pixel with a centre pivot, tinted by each renderer's colour. Built once
        /// and shared.
        /// </summary>
        private static Sprite SquareSprite
        {
            get
            {
                if (squareSprite == null)
                {
                    Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    texture.SetPixel(0, 0, Color.white);
                    texture.Apply();
                    squareSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 32f);
                }
                return squareSprite;
            }
        }

        /// <summary>
        /// A 32×32 white disc with an anti-aliased edge, at 32 pixels per unit, so one unit across
        /// before scaling.
        /// </summary>
        private static Sprite CircleSprite
        {
            get
            {
                if (circleSprite == null)
                {
                    const int size = 32;
                    Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
                    Vector2 center = new Vector2((size - 1) * 0.5f, (size - 1) * 0.5f);
                    // The centre is 15.5 and the radius 14.72. Alpha is clamp01(15.72 − distance),
                    // so pixels up to 14.72 from the centre are opaque and the edge fades to 0
                    // over one pixel, reaching 0 at 15.72.
                    float radius = (size * 0.5f) - 1.28f;
                    for (int y = 0; y < size; y++)
                    {
                        for (int x = 0; x < size; x++)
                        {
                            float distance = Vector2.Distance(new Vector2(x, y), center);
                            float alpha = Mathf.Clamp01((radius + 1f) - distance);
                            texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                        }
                    }
                    texture.Apply();
                    circleSprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 32f);
                }
                return circleSprite;
            }
        }

        /// <summary>
        /// The order matters: ConfigurePhysicsAuthority changes the Rigidbody2D made by
        /// CreatePhysics, and CreateVisuals reads ownerColor.
        /// </summary>
        private void Initialize(int ownerPlayerID, int mineID)
        {
            this.ownerPlayerID = ownerPlayerID;
            this.mineID = mineID;
            ownerColor = GetOwnerColor(ownerPlayerID);

            CreatePhysics();
            ConfigurePhysicsAuthority();
            CreateVisuals();
        }

        private void CreatePhysics()
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
            // These are the settings for the authority; ConfigurePhysicsAuthority overrides them
            // on every other client.
            rb.gravityScale = 1f;
            rb.mass = PhysicsMass;
            rb.drag = 0.35f;
            rb.angularDrag = 4f;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            rb.velocity = (Vector2)transform.up * DropVelocity;

            mineCollider = gameObject.AddComponent<CircleCollider2D>();
            mineCollider.radius = 0.22f;
            mineCollider.isTrigger = false;
            gameObject.AddComponent<BombermanMineProjectileSurface>();
            // Players pass through the mine. RefreshPlayerCollisionIgnores repeats this so
            // colliders that appear later are ignored as well.
            IgnorePlayerCollisions();
        }

        /// <summary>
        /// Non-authority clients make the body kinematic and still, so its position changes only
        /// through syncs and FreezeAt.
        /// </summary>
        private void ConfigurePhysicsAuthority()
        {
            hasPhysicsAuthority = ShouldApplyDamage(ownerPlayerID);
            if (hasPhysicsAuthority || rb == null) return;

            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.gravityScale = 0f;
            rb.isKinematic = true;
        }

        /// <summary>
        /// The per-frame order is: age, collision ignores, then either authority physics and sync
        /// or remote smoothing, then arming, hiding, visuals and finally the trigger check. Arming
        /// is evaluated before hiding, and ArmDelay is shorter than VisibleDuration, so a mine is
        /// always armed by the time it hides.
        /// </summary>
        private void Update()
        {
            if (triggered) return;

            age += TimeHandler.deltaTime;
            RefreshPlayerCollisionIgnores();
            if (hasPhysicsAuthority)
            {
                ClampVelocity();
                SyncMineTransform();
                // Only the authority removes a stray mine; the request goes through
                // RequestDeactivate so that every client drops it.
                if (IsOutOfBounds())
                {
                    RequestDeactivate(true);
                    return;
                }
            }
            else
            {
                ApplyRemoteSyncSmoothing();
            }

            if (!armed && age >= ArmDelay)
            {
                armed = true;
                // Only the authority sends the freeze, and only once, because of freezeRequested.
                if (hasPhysicsAuthority && !frozen && !freezeRequested)
                {
                    RequestFreeze();
                }
                if (armingParticles != null)
                {
                    // Stops emitting but lets the sparks already in flight fade out.
                    armingParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
            }

            if (!hidden && age >= VisibleDuration)
            {
                hidden = true;
                SetPostRevealVisibility();
            }

            UpdateVisuals();

            // Only the authority looks for a trigger, so exactly one client sends the explosion
            // request.
            if (!armed || !hasPhysicsAuthority) return;

            Player trigger = FindTriggeringPlayer();
            if (trigger != null)
            {
                TriggerExplosion();
            }
        }

        /// <summary>
        /// Re-applies the player collision ignores at most every 0.25 seconds instead of every
        /// frame.
        /// </summary>
        private void RefreshPlayerCollisionIgnores()
        {
            collisionRefreshTimer -= TimeHandler.deltaTime;
            if (collisionRefreshTimer > 0f) return;

            collisionRefreshTimer = 0.25f;
            IgnorePlayerCollisions();
        }

        private void IgnorePlayerCollisions()
        {
            if (mineCollider == null || PlayerManager.instance == null || PlayerManager.instance.players == null) return;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player == null) continue;

                Collider2D[] colliders = player.GetComponentsInChildren<Collider2D>();
                foreach (Collider2D playerCollider in colliders)
                {
                    // IgnoreCollision is called for each collider of each player, including
                    // colliders already ignored; repeating it has no further effect.
                    if (playerCollider != null && playerCollider != mineCollider)
                    {
                        Physics2D.IgnoreCollision(mineCollider, playerCollider, true);
                    }
                }
            }
        }

        /// <summary>
        /// Caps speed at MaxVelocity while keeping the direction. For example, a velocity of (10,
        /// 0) becomes (8, 0).
        /// </summary>
        private void ClampVelocity()
        {
            if (rb == null) return;

            if (rb.velocity.sqrMagnitude > MaxVelocity * MaxVelocity)
            {
                rb.velocity = rb.velocity.normalized * MaxVelocity;
            }
        }

        /// <summary>
        /// Sends the authority's transform at most every SyncInterval. Frozen mines and offline
        /// play send nothing, since FreezeAt has already pinned the position everywhere.
        /// </summary>
        private void SyncMineTransform()
        {
            if (frozen || PhotonNetwork.OfflineMode) return;

            syncTimer -= TimeHandler.deltaTime;
            if (syncTimer > 0f) return;
            syncTimer = SyncInterval;

            Vector2 position = transform.position;
            float rotation = transform.eulerAngles.z;
            Vector2 velocity = rb != null ? rb.velocity : Vector2.zero;
            float angularVelocity = rb != null ? rb.angularVelocity : 0f;
            // A send is skipped only when all three hold: the mine moved less than 0.02, turned
            // less than 2 degrees, and is slower than 0.1 units per second.
            if (Vector2.Distance(position, lastSyncedPosition) < 0.02f &&
                Mathf.Abs(Mathf.DeltaAngle(rotation, lastSyncedRotation)) < 2f &&
                velocity.sqrMagnitude < 0.01f)
            {
                return;
            }

            lastSyncedPosition = position;
            lastSyncedRotation = rotation;
            // The order of the arguments after the RPC name must match the handler's parameters in
            // BombermanMono.
            NetworkingManager.RPC(typeof(BombermanMono), "RPCA_SyncMineTransform", mineID, position.x, position.y, rotation, velocity.x, velocity.y, angularVelocity);
        }

        /// <summary>
        /// Pulls the remote copy toward the last synced pose, extrapolated by the synced
        /// velocities.
        /// </summary>
        private void ApplyRemoteSyncSmoothing()
        {
            if (!hasSyncTarget || frozen) return;

            // Extrapolation is capped at 0.12 seconds, so a late packet cannot push the mine far
            // ahead. For example, a velocity of (5, 0) received 0.05 seconds ago moves the target
            // 0.25 along x.
            float syncAge = Mathf.Clamp(Time.time - lastSyncReceiveTime, 0f, 0.12f);
            Vector2 predictedPosition = targetSyncedPosition + targetSyncedVelocity * syncAge;
            Vector3 targetPosition = new Vector3(predictedPosition.x, predictedPosition.y, transform.position.z);
            // Exponential smoothing that does not depend on frame rate. At 60 fps it is 1 − e^−0.4
            // ≈ 0.33, so about a third of the gap closes each frame.
            float smoothing = 1f - Mathf.Exp(-24f * TimeHandler.deltaTime);
            transform.position = Vector3.Lerp(transform.position, targetPosition, smoothing);

            float predictedRotation = targetSyncedRotation + targetSyncedAngularVelocity * syncAge;
            float rotation = Mathf.LerpAngle(transform.eulerAngles.z, predictedRotation, smoothing);
            transform.rotation = Quaternion.Euler(0f, 0f, rotation);
        }

        /// <summary>
        /// Returns the first living player, in list order, who is within TriggerRadius and in line
        /// of sight; this includes the mine's owner.
        /// </summary>
        private Player FindTriggeringPlayer()
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return null;

            Vector2 position = transform.position;
            // Iterates a copy so that changes to the player list during the checks do not affect
            // the loop.
            foreach (Player player in PlayerManager.instance.players.ToArray())
            {
                if (player == null || player.data == null || player.data.dead)
                {
                    continue;
                }
                if (GetDistanceToPlayer(position, player) <= TriggerRadius &&
                    HasLineOfSight(position, player))
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the current position as the freeze point, so every client pins the mine at the
        /// same place. Offline, the handler is called directly.
        /// </summary>
        private void RequestFreeze()
        {
            freezeRequested = true;
            Vector2 position = transform.position;
            if (PhotonNetwork.OfflineMode)
            {
                BombermanMono.RPCA_FreezeMine(mineID, position.x, position.y);
            }
            else
            {
                NetworkingManager.RPC(typeof(BombermanMono), "RPCA_FreezeMine", mineID, position.x, position.y);
            }
        }

        /// <summary>
        /// Pins the mine at position, removes its motion and locks all of its axes. freezeRequested
        /// is also set, so a client that later checks it sends no request of its own.
        /// </summary>
        private void FreezeAt(Vector2 position)
        {
            frozen = true;
            freezeRequested = true;
            transform.position = new Vector3(position.x, position.y, transform.position.z);
            if (rb == null) return;

            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.gravityScale = 0f;
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
        }

        /// <summary>
        /// Stores a sync as the smoothing target. A gap larger than 1.2 units is closed by snapping
        /// immediately instead of being smoothed.
        /// </summary>
        private void ApplySyncedTransform(Vector2 position, float rotation, Vector2 velocity, float angularVelocity)
        {
            if (hasPhysicsAuthority || frozen) return;

            targetSyncedPosition = position;
            targetSyncedRotation = rotation;
            targetSyncedVelocity = velocity;
            targetSyncedAngularVelocity = angularVelocity;
            lastSyncReceiveTime = Time.time;
            hasSyncTarget = true;

            if (Vector2.Distance(transform.position, position) > 1.2f)
            {
                transform.position = new Vector3(position.x, position.y, transform.position.z);
                transform.rotation = Quaternion.Euler(0f, 0f, rotation);
            }
        }

        /// <summary>
        /// triggered is set before sending, so the request is made once and Update stops at its
        /// first check afterwards.
        /// </summary>
        private void TriggerExplosion()
        {
            if (triggered) return;

            triggered = true;
            Vector2 position = transform.position;
            if (PhotonNetwork.OfflineMode)
            {
                BombermanMono.RPCA_ExplodeMine(ownerPlayerID, mineID, position.x, position.y);
            }
            else
            {
                NetworkingManager.RPC(typeof(BombermanMono), "RPCA_ExplodeMine", ownerPlayerID, mineID, position.x, position.y);
            }
        }

        /// <summary>
        /// Only the client chosen by ShouldApplyDamage sends the removal request; on other clients
        /// this call does nothing.
        /// </summary>
        private void RequestDeactivate(bool showEffect)
        {
            if (!ShouldApplyDamage(ownerPlayerID)) return;

            if (PhotonNetwork.OfflineMode)
            {
                BombermanMono.RPCA_DeactivateMine(mineID);
            }
            else
            {
                NetworkingManager.RPC(typeof(BombermanMono), "RPCA_DeactivateMine", mineID);
            }
        }

        private bool IsOutOfBounds()
        {
            Vector3 position = transform.position;
            return Mathf.Abs(position.x) > OutOfBoundsLimit || Mathf.Abs(position.y) > OutOfBoundsLimit;
        }

        /// <summary>
        /// All parts use the MostFront sorting layer. From back to front the orders are: shadow
        /// 117, danger ring 118, outline and spikes 119, body 120, shine 121, cap, antenna, lamp
        /// and pulse ring 122, and sparks 123.
        /// </summary>
        private void CreateVisuals()
        {
            shadow = CreateSprite("Shadow", CircleSprite, new Color(0f, 0f, 0f, 0.45f), new Vector3(0.64f, 0.28f, 1f), new Vector3(0f, -0.09f, 0f), 117);
            outline = CreateSprite("Outline", CircleSprite, new Color(0.98f, 0.78f, 0.28f, 1f), new Vector3(0.58f, 0.58f, 1f), new Vector3(0f, 0f, 0f), 119);
            body = CreateSprite("Body", CircleSprite, new Color(0.28f, 0.31f, 0.34f, 1f), new Vector3(0.5f, 0.5f, 1f), new Vector3(0f, 0f, 0f), 120);
            shine = CreateSprite("Shine", CircleSprite, new Color(0.8f, 0.88f, 0.95f, 0.55f), new Vector3(0.17f, 0.09f, 1f), new Vector3(-0.1f, 0.13f, 0f), 121);
            cap = CreateSprite("Cap", SquareSprite, new Color(0.72f, 0.52f, 0.16f, 1f), new Vector3(0.28f, 0.08f, 1f), new Vector3(0f, 0.24f, 0f), 122);
            antenna = CreateSprite("Antenna", SquareSprite, new Color(0.92f, 0.72f, 0.24f, 1f), new Vector3(0.045f, 0.22f, 1f), new Vector3(0f, 0.36f, 0f), 122);
            core = CreateSprite("Lamp", CircleSprite, new Color(1f, 0.12f, 0.04f, 1f), new Vector3(0.14f, 0.14f, 1f), new Vector3(0f, 0.43f, 0f), 122);

            CreateSpike("SpikeL", new Vector3(-0.29f, -0.18f, 0f), 28f);
            CreateSpike("SpikeR", new Vector3(0.29f, -0.18f, 0f), -28f);
            CreateSpike("SpikeBL", new Vector3(-0.15f, -0.30f, 0f), -20f);
            CreateSpike("SpikeBR", new Vector3(0.15f, -0.30f, 0f), 20f);

            radiusRing = CreateRing("VisibleRadius", TriggerRadius, new Color(1f, 0.2f, 0.05f, 0.24f), 0.035f, 118);
            pulseRing = CreateRing("Pulse", 0.45f, new Color(1f, 0.45f, 0.1f, 0.75f), 0.06f, 122);
            armingParticles = CreateArmingParticles();
        }

        /// <summary>
        /// Spikes are kept in the spikes list so that the visibility and fade code can reach all of
        /// them.
        /// </summary>
        private void CreateSpike(string name, Vector3 localPosition, float angle)
        {
            SpriteRenderer spike = CreateSprite(name, SquareSprite, new Color(0.86f, 0.66f, 0.22f, 1f), new Vector3(0.05f, 0.22f, 1f), localPosition, 119);
            spike.transform.localEulerAngles = new Vector3(0f, 0f, angle);
            spikes.Add(spike);
        }

        /// <summary>
        /// Creates a child renderer at localPosition with the given scale, both multiplied by
        /// MineVisualScale.
        /// </summary>
        private SpriteRenderer CreateSprite(string name, Sprite sprite, Color color, Vector3 scale, Vector3 localPosition, int sortingOrder)
        {
            GameObject spriteObject = new GameObject(name);
            spriteObject.transform.SetParent(transform, false);
            spriteObject.transform.localPosition = localPosition * MineVisualScale;
            spriteObject.transform.localScale = scale * MineVisualScale;

            SpriteRenderer renderer = spriteObject.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.material = SharedMaterial;
            renderer.color = color;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = sortingOrder;
            return renderer;
        }

        /// <summary>
        /// Builds a closed 64-point ring in the mine's local space, so the ring moves and rotates
        /// with the mine.
        /// </summary>
        private LineRenderer CreateRing(string name, float radius, Color color, float width, int sortingOrder)
        {
            GameObject ringObject = new GameObject(name);
            ringObject.transform.SetParent(transform, false);
            LineRenderer line = ringObject.AddComponent<LineRenderer>();
            line.material = SharedMaterial;
            line.useWorldSpace = false;
            line.loop = true;
            line.positionCount = 64;
            line.startWidth = width;
            line.endWidth = width;
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = sortingOrder;
            DrawRing(line, radius);
            return line;
        }

        /// <summary>
        /// Looping sparks that last until arming; world simulation space leaves the emitted sparks
        /// behind when the mine moves.
        /// </summary>
        private ParticleSystem CreateArmingParticles()
        {
            GameObject particleObject = new GameObject("ArmingSparks");
            particleObject.transform.SetParent(transform, false);

            ParticleSystem particles = particleObject.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.55f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.25f, 0.75f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.06f);
            // Each spark starts with a random colour between orange and the owner colour.
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.38f, 0.08f, 0.9f), ownerColor);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 60;

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 18f;

            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.28f;

            ParticleSystemRenderer renderer = particleObject.GetComponent<ParticleSystemRenderer>();
            renderer.material = SharedMaterial;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 123;
            particles.Play();
            return particles;
        }

        /// <summary>
        /// Drives the lamp, body, outline and rings each frame from age. Before arming they ramp
        /// with warning; after arming they pulse with pulse.
        /// </summary>
        private void UpdateVisuals()
        {
            // PingPong goes 0→1→0. Armed at a rate of 6, one full cycle takes about 0.33 seconds;
            // unarmed at 2.5 it takes 0.8 seconds.
            float pulse = Mathf.PingPong(age * (armed ? 6f : 2.5f), 1f);
            // Arming progress from 0 to 1; for example, at age 1 it is 0.5.
            float warning = Mathf.Clamp01(age / ArmDelay);
            Color warningColor = armed
                ? Color.Lerp(new Color(0.35f, 0.02f, 0.01f, 0.35f), new Color(1f, 0.05f, 0.01f, 1f), pulse)
                : Color.Lerp(new Color(0.25f, 0.12f, 0.04f, 0.75f), new Color(1f, 0.5f, 0.08f, 1f), warning);

            // Once hidden, only the owner marker is updated.
            if (hidden)
            {
                UpdateOwnerMarker(pulse);
                return;
            }

            if (core != null)
            {
                core.color = warningColor;
                float scale = armed ? Mathf.Lerp(0.11f, 0.20f, pulse) : Mathf.Lerp(0.10f, 0.15f, warning);
                core.transform.localScale = new Vector3(scale, scale, 1f);
            }

            if (body != null)
            {
                body.color = armed
                    ? Color.Lerp(new Color(0.28f, 0.31f, 0.34f, 1f), new Color(0.42f, 0.18f, 0.10f, 1f), pulse * 0.45f)
                    : new Color(0.28f, 0.31f, 0.34f, 1f);
            }

            if (outline != null)
            {
                outline.color = armed
                    ? Color.Lerp(new Color(0.98f, 0.78f, 0.28f, 1f), new Color(1f, 0.30f, 0.08f, 1f), pulse * 0.4f)
                    : new Color(0.98f, 0.78f, 0.28f, 1f);
            }

            if (radiusRing != null)
            {
                Color ringColor = armed
                    ? new Color(1f, 0.08f, 0.02f, Mathf.Lerp(0.06f, 0.22f, pulse))
                    : new Color(1f, 0.45f, 0.08f, 0.10f + 0.20f * warning);
                radiusRing.startColor = ringColor;
                radiusRing.endColor = ringColor;
            }

            if (pulseRing != null)
            {
                // Armed, the pulse ring sweeps out to the 2-unit trigger radius while fading to
                // transparent.
                float pulseRadius = armed ? Mathf.Lerp(0.35f, 2.0f, pulse) : Mathf.Lerp(0.25f, 0.85f, pulse);
                Color pulseColor = armed
                    ? new Color(1f, 0.08f, 0.02f, Mathf.Lerp(0.75f, 0f, pulse))
                    : new Color(1f, 0.5f, 0.08f, Mathf.Lerp(0.55f, 0f, pulse));
                DrawRing(pulseRing, pulseRadius);
                pulseRing.startColor = pulseColor;
                pulseRing.endColor = pulseColor;
            }
        }

        /// <summary>
        /// Turns every part on or off. The sparks play only when the mine is shown and not yet
        /// armed; otherwise they are stopped and cleared.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (shadow != null) shadow.enabled = visible;
            if (outline != null) outline.enabled = visible;
            if (body != null) body.enabled = visible;
            if (shine != null) shine.enabled = visible;
            if (cap != null) cap.enabled = visible;
            if (core != null) core.enabled = visible;
            if (antenna != null) antenna.enabled = visible;
            foreach (SpriteRenderer spike in spikes)
            {
                if (spike != null) spike.enabled = visible;
            }
            if (radiusRing != null) radiusRing.enabled = visible;
            if (pulseRing != null) pulseRing.enabled = visible;
            if (armingParticles != null)
            {
                if (visible && !armed) armingParticles.Play();
                else armingParticles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// Applies the faded look once, at VisibleDuration. On clients without the owner marker,
        /// every part is turned off.
        /// </summary>
        private void SetPostRevealVisibility()
        {
            bool showOwnerMarker = ShouldShowOwnerMarker();
            SetVisible(showOwnerMarker);
            // The danger ring follows the marker rule, and the pulse ring is turned off after
            // SetVisible. UpdateOwnerMarker never turns the pulse ring back on.
            if (radiusRing != null) radiusRing.enabled = showOwnerMarker;
            if (pulseRing != null) pulseRing.enabled = false;

            if (shadow != null) shadow.color = new Color(0f, 0f, 0f, 0.25f);
            if (outline != null) outline.color = new Color(1f, 0.84f, 0.32f, 0.5f);
            if (body != null) body.color = new Color(0.34f, 0.38f, 0.42f, 0.55f);
            if (shine != null) shine.color = new Color(0.9f, 0.96f, 1f, 0.30f);
            if (cap != null) cap.color = new Color(0.82f, 0.6f, 0.18f, 0.55f);
            if (antenna != null) antenna.color = new Color(0.92f, 0.72f, 0.24f, 0.55f);
            if (radiusRing != null)
            {
                radiusRing.startColor = new Color(1f, 0.32f, 0.06f, 0.18f);
                radiusRing.endColor = radiusRing.startColor;
            }
            foreach (SpriteRenderer spike in spikes)
            {
                if (spike != null) spike.color = new Color(0.86f, 0.66f, 0.22f, 0.48f);
            }
        }

        /// <summary>
        /// Re-checks the marker rule each frame, so the mine's visibility follows any change in who
        /// owns the player's view. When shown, only the lamp and the danger ring pulse.
        /// </summary>
        private void UpdateOwnerMarker(float pulse)
        {
            bool showOwnerMarker = ShouldShowOwnerMarker();
            if (shadow != null) shadow.enabled = showOwnerMarker;
            if (outline != null) outline.enabled = showOwnerMarker;
            if (body != null) body.enabled = showOwnerMarker;
            if (shine != null) shine.enabled = showOwnerMarker;
            if (cap != null) cap.enabled = showOwnerMarker;
            if (core != null) core.enabled = showOwnerMarker;
            if (antenna != null) antenna.enabled = showOwnerMarker;
            if (radiusRing != null) radiusRing.enabled = showOwnerMarker;
            foreach (SpriteRenderer spike in spikes)
            {
                if (spike != null) spike.enabled = showOwnerMarker;
            }

            if (!showOwnerMarker) return;

            if (core != null)
            {
                core.color = new Color(1f, 0.08f, 0.03f, Mathf.Lerp(0.25f, 0.75f, pulse));
                float scale = Mathf.Lerp(0.08f, 0.14f, pulse);
                core.transform.localScale = new Vector3(scale, scale, 1f);
            }
            if (radiusRing != null)
            {
                radiusRing.startColor = new Color(1f, 0.32f, 0.06f, Mathf.Lerp(0.10f, 0.24f, pulse));
                radiusRing.endColor = radiusRing.startColor;
            }
        }

        /// <summary>
        /// Offline, the mine is always shown; online, only on the client whose PhotonView belongs
        /// to the owner. Otherwise, including when the owner cannot be found, it is hidden.
        /// </summary>
        private bool ShouldShowOwnerMarker()
        {
            if (PhotonNetwork.OfflineMode) return true;

            Player owner = GetPlayer(ownerPlayerID);
            return owner != null && owner.data != null && owner.data.view != null && owner.data.view.IsMine;
        }

        /// <summary>
        /// Places the line's points evenly around a circle, 2π divided by the point count apart.
        /// With loop set, the last point joins the first.
        /// </summary>
        private static void DrawRing(LineRenderer line, float radius)
        {
            if (line == null) return;

            int positions = line.positionCount;
            for (int i = 0; i < positions; i++)
            {
                float angle = (float)i / positions * Mathf.PI * 2f;
                line.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
            }
        }

        /// <summary>
        /// Uses the colour of the first SpriteRenderer found in the owner's children, or orange-red
        /// when there is no such owner or renderer.
        /// </summary>
        private static Color GetOwnerColor(int ownerPlayerID)
        {
            Player owner = GetPlayer(ownerPlayerID);
            if (owner == null) return new Color(1f, 0.2f, 0.05f, 1f);

            SpriteRenderer renderer = owner.GetComponentInChildren<SpriteRenderer>();
            return renderer != null ? renderer.color : new Color(1f, 0.2f, 0.05f, 1f);
        }
    }
}
