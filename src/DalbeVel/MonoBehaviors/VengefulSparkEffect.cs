/*
 * Fires a retaliatory bullet back at whoever hits this player and keeps it in step across Photon
 * clients. The owning client filters each hit through CanShootSpark. It then broadcasts
 * RPC_FireSpark with the position, direction, damage, attacker ID, a shared random seed and a
 * start time slightly in the future. Every client registers a suppression token, plays the seeded
 * particle burst and launch visual at that shared time, and rebuilds a hidden gun clone that
 * carries the attacker's stats. Only the owner then spawns the networked projectile, and it asks
 * all clients through RPCA_InitBullet to initialize that projectile with their own clone. Spark
 * bullets are tagged with VengefulSparkMarker so that their hits do not spark back.
 */
using DalbeVel;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace DalbeVel.MonoBehaviors
{
    public class VengefulSparkEffect : MonoBehaviour
    {
        /// <summary>
        /// Seconds added to the synchronized clock when a spark is sent, so each client schedules
        /// its particle burst for the same network moment. A client whose RPC arrives later than
        /// this lead fast-forwards the burst instead of starting it late.
        /// </summary>
        private const double VisualSyncLeadTime = 0.08;

        /// <summary>
        /// Local time of the last spark sent from this client. It starts far in the past so the 0.5
        /// s cooldown in CanShootSpark never blocks the first hit, and OnRoundStart resets it to
        /// the same value.
        /// </summary>
        private float lastShootTime = -999f;
        /// <summary>
        /// Stays false until Initialize runs, and CanShootSpark rejects every hit while it is
        /// false.
        /// </summary>
        private bool hasCard = false;
        public bool hasHealBonus = false;

        private Player player;
        /// <summary>
        /// Hidden clone built for each spark by SetupSparkGunFromAttacker and destroyed by
        /// CleanupSparkGun. sparkGun is its Gun component and is non-null only while the clone
        /// exists.
        /// </summary>
        private GameObject sparkGunObject;
        private Gun sparkGun;

        private void Awake()
        {
            player = GetComponent<Player>();
        }

        private void OnDestroy()
        {
            CleanupSparkGun();
        }

        public void Initialize()
        {
            hasCard = true;
            hasHealBonus = true;
        }

        /// <summary>
        /// Rebuilds the hidden spark gun. It clones the GameObject of the gun this player holds,
        /// copies the attacker's Gun stats onto it, then forces a single straight shot with no
        /// spread or recoil, owned by this player. Returns false and leaves no clone behind if the
        /// attacker gun, the held gun or the clone's Gun component is missing, or if anything
        /// throws.
        /// </summary>
        private bool SetupSparkGunFromAttacker(Gun attackerGun)
        {
            if (attackerGun == null) return false;

            // Any clone from a previous spark is destroyed first, so at most one clone exists per
            // player.
            CleanupSparkGun();

            try
            {
                var holding = player.GetComponent<Holding>();
                if (holding == null || holding.holdable == null) return false;

                var gunComponent = holding.holdable.GetComponent<Gun>();
                var originalGunObject = gunComponent?.gameObject;
                if (originalGunObject == null) return false;

                // Instantiate a copy of the player's gun as our spark gun
                sparkGunObject = GameObject.Instantiate(originalGunObject, new Vector3(500f, 500f, -100f), Quaternion.identity);
                // Keeps the clone alive across scene loads; it is removed only through
                // CleanupSparkGun, which runs on destroy, on round start or when the next spark
                // rebuilds it.
                GameObject.DontDestroyOnLoad(sparkGunObject);

                // Disable rendering on the spark gun (we only need it for projectile instantiation)
                foreach (Transform child in sparkGunObject.transform)
                {
                    var renderers = child.GetComponentsInChildren<Renderer>();
                    foreach (var r in renderers)
                    {
                        r.enabled = false;
                    }
                }

                // Now set up the spark gun parameters
                sparkGun = sparkGunObject.GetComponent<Gun>();
                // Without a Gun component there is nothing to configure, so the clone is
                // discarded.
                if (sparkGun == null)
                {
                    CleanupSparkGun();
                    return false;
                }

                // Copy all gun stats from the attacker's gun
                CopyAllGunStats(attackerGun, sparkGun);

                // Override with our specific parameters
                sparkGun.player = player;
                // CopyAllGunStats copied the attacker's player and attackID, so these
                // reassignments make the spark count as this player's attack.
                sparkGun.attackID = player.playerID;
                sparkGun.numberOfProjectiles = 1;
                sparkGun.bursts = 0;
                sparkGun.timeBetweenBullets = 0f;
                sparkGun.spread = 0f;
                sparkGun.multiplySpread = 0f;
                sparkGun.evenSpread = 0f;
                sparkGun.recoil = 0f;
                sparkGun.bodyRecoil = 0f;
                sparkGun.shake = 0f;
                sparkGun.attackSpeed = 0.1f;
                sparkGun.attackSpeedMultiplier = 1f;
                sparkGun.dontAllowAutoFire = true;
                sparkGun.sinceAttack = 10f;
                sparkGun.isProjectileGun = true;
                sparkGun.gravity = 0f; // Straight path, no arc

                // Copy projectiles from attacker's gun
                sparkGun.projectiles = attackerGun.projectiles;
                // The attacker's spawn list is copied into a new array with one marker entry
                // appended, so the attacker's own array is left unchanged. A null list becomes
                // just the marker entry.
                var originalObjectsToSpawn = attackerGun.objectsToSpawn ?? new ObjectsToSpawn[0];
                var objectsToSpawnList = new List<ObjectsToSpawn>(originalObjectsToSpawn);
                objectsToSpawnList.Add(VengefulSparkMarker.CreateObjectsToSpawn());
                sparkGun.objectsToSpawn = objectsToSpawnList.ToArray();

                // Don't fire automatically - we'll fire manually
                sparkGun.ShootPojectileAction = null;

                return true;
            }
            catch (System.Exception ex)
            {
                DalbeVel.LogError("[VengefulSpark] Failed to setup spark gun: " + ex.Message);
                CleanupSparkGun();
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no clone exists; otherwise it destroys the clone and clears both
        /// references so later null checks on sparkGun fail.
        /// </summary>
        private void CleanupSparkGun()
        {
            if (sparkGunObject != null)
            {
                Destroy(sparkGunObject);
                sparkGunObject = null;
                sparkGun = null;
            }
        }

        /// <summary>
        /// Entry point on a hit. Example: a hit of (30, 40) has magnitude 50, passes the 3-damage
        /// threshold and yields a spark worth 15. Only the client that owns this player's
        /// PhotonView aims, seeds and broadcasts the spark and starts the cooldown. CanShootSpark
        /// runs before that ownership test, so a matching suppression token is consumed on
        /// whichever client calls this.
        /// </summary>
        public void OnDamageReceived(Vector2 damage, Player attacker, GameObject damagingWeapon)
        {
            if (!CanShootSpark(damage, attacker, damagingWeapon))
                return;

            // Damage calculation: based on damage received (higher damage = stronger bullet)
            // Scale: 1 damage = 0.3 damage on bullet
            float sparkDamage = damage.magnitude * 0.3f;

            if (player.data.view.IsMine)
            {
                Vector3 startPosition = transform.position;
                Vector3 attackerPosition = attacker.transform.position;
                // The direction runs from this player's position toward the attacker's position at
                // the moment of the hit.
                Vector3 shootDirection = (attackerPosition - startPosition).normalized;

                // Generate random seed for bullet
                int seed = UnityEngine.Random.Range(1, int.MaxValue);
                // The seed lies between 1 and int.MaxValue - 1 because the integer Range excludes
                // its upper bound, so the later uint cast in SpawnSparkParticles stays positive.
                double visualStartTime = GetSynchronizedTime() + VisualSyncLeadTime;

                // Fire the spark via RPC
                player.data.view.RPC("RPC_FireSpark", RpcTarget.All,
                    startPosition, shootDirection, sparkDamage, attacker.playerID, seed, visualStartTime);

                    // The cooldown is stamped when the RPC is sent, not when the bullet actually
                    // fires.
                    lastShootTime = Time.time;
            }
        }

        /// <summary>
        /// Checks run in this order, and the first failure rejects the hit: card held, player data
        /// present, player playing and alive, damage magnitude at least 3, an attacker other than
        /// self, no marker or matching suppression token, and at least 0.5 s since the last spark.
        /// Because suppression is checked before the cooldown, a matching token is used up even
        /// when the cooldown would have rejected the hit anyway.
        /// </summary>
        private bool CanShootSpark(Vector2 damage, Player attacker, GameObject damagingWeapon)
        {
            if (!hasCard) return false;
            if (player == null || player.data == null) return false;
            if (!player.data.isPlaying || player.data.dead) return false;
            if (damage.magnitude < 3f) return false; // Small damages don't trigger sparks
            if (attacker == null || attacker == player) return false;
            if (VengefulSparkMarker.ShouldSuppressCounterSpark(damagingWeapon, player, attacker, damage)) return false;
            // Cooldown to prevent spam from multiple bullets
            if (Time.time - lastShootTime < 0.5f) return false;

            // Prevent chain reactions: don't trigger if damage came from a Vengeful Spark bullet
            if (damagingWeapon != null && VengefulSparkMarker.HasMarker(damagingWeapon))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on every client, including this player's own (RpcTarget.All). The token recorded
        /// here lets the attacker's client recognize the incoming spark hit and not fire a
        /// counter-spark at this player. Visuals start at once from the shared seed and start time,
        /// while the bullet goes through FireSparkCoroutine.
        /// </summary>
        [PunRPC]
        public void RPC_FireSpark(Vector3 position, Vector3 direction, float damage, int attackerPlayerID, int visualSeed, double visualStartTime)
        {
            if (player != null)
            {
                VengefulSparkMarker.RegisterSuppression(player.playerID, attackerPlayerID, damage);
            }

            SpawnSparkParticles(position, direction, visualSeed, visualStartTime);
            VengefulSparkLaunchVisual.Create(position, direction, transform.localScale.x, visualSeed, visualStartTime);

            StartCoroutine(FireSparkCoroutine(position, direction, damage, attackerPlayerID));
        }

        /// <summary>
        /// Builds a one-shot cone burst of 30 to 40 particles aimed along the spark direction.
        /// Seeding it with visualSeed and turning off auto seeding makes every client generate the
        /// same burst. Playback waits in PlaySynchronizedParticles rather than starting here.
        /// </summary>
        private void SpawnSparkParticles(Vector3 position, Vector3 direction, int visualSeed, double visualStartTime)
        {
            var particleObj = new GameObject("VengefulSparkBurst");
            particleObj.transform.position = position;

            var particleSystem = particleObj.AddComponent<ParticleSystem>();
            particleSystem.useAutoRandomSeed = false;
            particleSystem.randomSeed = (uint)visualSeed;
            var main = particleSystem.main;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(6f, 14f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.85f, 0.1f, 1f),
                new Color(1f, 0.4f, 0f, 1f)
            );
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 40;
            main.gravityModifier = 0.2f;
            main.loop = false;

            var emission = particleSystem.emission;
            emission.enabled = true;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[]
            {
                new ParticleSystem.Burst(0f, 30, 40)
            });

            var shape = particleSystem.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 25f;
            shape.radius = 0.1f;

            // Point cone in fire direction
            particleObj.transform.rotation = Quaternion.LookRotation(direction);

            var colorOverLifetime = particleSystem.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(1f, 0.9f, 0.3f), 0f),
                    new GradientColorKey(new Color(1f, 0.3f, 0f), 0.5f),
                    new GradientColorKey(new Color(0.5f, 0.1f, 0f), 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.6f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = gradient;

            var renderer = particleObj.GetComponent<ParticleSystemRenderer>();
            // Draws the burst on the MostFront sorting layer at order 100, using the built-in
            // Sprites/Default shader.
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 100;
            renderer.material = new Material(Shader.Find("Sprites/Default"));

            StartCoroutine(PlaySynchronizedParticles(particleObj, particleSystem, visualStartTime));
        }

        /// <summary>
        /// Waits each frame until the shared clock reaches visualStartTime, then fast-forwards the
        /// system by however far it is already past that moment before playing. Example: if the
        /// first check after the wait reads 0.02 s late, the system is simulated 0.02 s ahead and
        /// destroyed after 0.98 s, so each client's burst ends at about the same time; the object
        /// lives at least 0.05 s. If the object was destroyed during the wait, nothing plays.
        /// </summary>
        private IEnumerator PlaySynchronizedParticles(GameObject particleObj, ParticleSystem ps, double visualStartTime)
        {
            while (GetSynchronizedTime() < visualStartTime)
            {
                yield return null;
            }

            if (particleObj == null || ps == null)
                yield break;

            float elapsed = Mathf.Max(0f, (float)(GetSynchronizedTime() - visualStartTime));
            if (elapsed > 0f)
            {
                ps.Simulate(elapsed, true, true);
            }

            ps.Play();
            Destroy(particleObj, Mathf.Max(0.05f, 1f - elapsed));
        }

        /// <summary>
        /// Resolves the attacker by playerID from PlayerManager and stops quietly if that player or
        /// their gun cannot be found. The clone is rebuilt on every client, but ShootBullet returns
        /// early on non-owners, so only the owner spawns the bullet; other clients keep the clone
        /// for RPCA_InitBullet.
        /// </summary>
        private IEnumerator FireSparkCoroutine(Vector3 position, Vector3 direction, float damage, int attackerPlayerID)
        {
            // Find the attacker player
            Player attacker = null;

            var manager = PlayerManager.instance;
            if (manager != null && manager.players != null)
            {
                foreach (var p in manager.players)
                {
                    if (p != null && p.playerID == attackerPlayerID)
                    {
                        attacker = p;
                        break;
                    }
                }
            }

            if (attacker == null)
            {
                yield break;
            }

            // Setup spark gun from attacker's gun
            var attackerGun = attacker.data?.weaponHandler?.gun;
            if (attackerGun == null)
                yield break;

            bool setupSuccess = SetupSparkGunFromAttacker(attackerGun);

            // The shot is taken on the frame after setup.
            yield return null;

            // Only fire if we successfully setup the spark gun
            if (setupSuccess && sparkGun != null && sparkGun.projectiles != null && sparkGun.projectiles.Length > 0)
            {
                // Fire the bullet
                ShootBullet(position, direction, damage);
            }
        }

        /// <summary>
        /// Owner only. Spawns the first projectile prefab of the copied list through
        /// PhotonNetwork.Instantiate, tags it, and turns the requested damage into a multiplier of
        /// the gun's damage scaled by 55. Example: spark damage 15 with gun damage 1 gives a base
        /// of 55 and a multiplier of about 0.27; a gun damage of 0 or less gives a multiplier of 0.
        /// </summary>
        private void ShootBullet(Vector3 position, Vector3 direction, float damage)
        {
            if (sparkGun == null || sparkGun.projectiles == null || sparkGun.projectiles.Length == 0)
            {
                return;
            }

            // Only fire if player is local (prevent double firing in multiplayer)
            if (player == null || player.data == null || player.data.view == null || !player.data.view.IsMine)
                return;

            try
            {
                // Get projectile prefab from spark gun (copied from attacker)
                var projectilePrefab = sparkGun.projectiles[0].objectToSpawn;
                if (projectilePrefab == null)
                    return;

                // Instantiate via Photon
                var rotation = Quaternion.LookRotation(direction);
                // PhotonNetwork.Instantiate resolves prefabs by name, so the projectile's
                // GameObject name must match a prefab Photon can load.
                var networkObj = PhotonNetwork.Instantiate(projectilePrefab.gameObject.name, position, rotation);

                if (networkObj == null)
                    return;

                VengefulSparkMarker.AttachTo(networkObj);
                float randomSeed = UnityEngine.Random.Range(0f, 1f);
                int numProj = 1;
                float baseDamage = sparkGun.damage * 55f; // Approximate base bullet damage
                float damageMultiplier = baseDamage > 0f ? damage / baseDamage : 0f;

                // Offline, the bullet is initialized directly. Online, every client, the owner
                // included, initializes it through RPCA_InitBullet with the same seed and
                // multiplier.
                if (PhotonNetwork.OfflineMode)
                {
                    sparkGun.BulletInit(networkObj, numProj, damageMultiplier, randomSeed, false);
                }
                else
                {
                    var bulletView = networkObj.GetComponent<PhotonView>();
                    if (bulletView != null)
                    {
                        player.data.view.RPC("RPCA_InitBullet", RpcTarget.All,
                            bulletView.ViewID, numProj, damageMultiplier, randomSeed);
                    }
                }
            }
            catch (System.Exception ex)
            {
                DalbeVel.LogError("[VengefulSpark] Failed to shoot bullet: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on all clients: finds the spawned bullet by its view ID, tags it, and initializes
        /// it with this client's own spark gun clone. If the clone is missing on a client, the
        /// bullet stays tagged but uninitialized there. AttachTo skips objects that already carry a
        /// marker, so repeating it after BulletInit adds no second component.
        /// </summary>
        [PunRPC]
        public void RPCA_InitBullet(int bulletViewID, int numProj, float damageMultiplier, float seed)
        {
            try
            {
                var view = PhotonView.Find(bulletViewID);
                if (view == null) return;

                var bullet = view.gameObject;
                if (bullet == null) return;

                VengefulSparkMarker.AttachTo(bullet);

                // Use the spark gun to initialize this bullet
                if (sparkGun != null)
                {
                    sparkGun.BulletInit(bullet, numProj, damageMultiplier, seed, false);
                    VengefulSparkMarker.AttachTo(bullet);
                }
            }
            catch (System.Exception ex)
            {
                DalbeVel.LogError("[VengefulSpark] Failed to init bullet: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets per-round state: the cooldown no longer blocks the first hit of the new round,
        /// and any leftover clone is destroyed.
        /// </summary>
        public void OnRoundStart()
        {
            lastShootTime = -999f;
            CleanupSparkGun();
        }

        // Copy all gun stats from one gun to another
        private static void CopyAllGunStats(Gun from, Gun to)
        {
            // Plain field-by-field assignment, and nothing happens if either gun is null. Arrays
            // such as projectiles and objectsToSpawn are shared by reference with the source gun
            // rather than duplicated.
            if (from == null || to == null) return;

            to.damage = from.damage;
            to.damageAfterDistanceMultiplier = from.damageAfterDistanceMultiplier;
            to.bulletDamageMultiplier = from.bulletDamageMultiplier;
            to.projectileSpeed = from.projectileSpeed;
            to.projectielSimulatonSpeed = from.projectielSimulatonSpeed;
            to.gravity = from.gravity;
            to.drag = from.drag;
            to.dragMinSpeed = from.dragMinSpeed;
            to.spread = from.spread;
            to.evenSpread = from.evenSpread;
            to.multiplySpread = from.multiplySpread;
            to.size = from.size;
            to.knockback = from.knockback;
            to.projectileSize = from.projectileSize;
            to.projectileColor = from.projectileColor;
            to.numberOfProjectiles = from.numberOfProjectiles;
            to.bursts = from.bursts;
            to.timeBetweenBullets = from.timeBetweenBullets;
            to.reflects = from.reflects;
            to.smartBounce = from.smartBounce;
            to.bulletPortal = from.bulletPortal;
            to.randomBounces = from.randomBounces;
            to.destroyBulletAfter = from.destroyBulletAfter;
            to.slow = from.slow;
            to.percentageDamage = from.percentageDamage;
            to.speedMOnBounce = from.speedMOnBounce;
            to.dmgMOnBounce = from.dmgMOnBounce;
            to.objectsToSpawn = from.objectsToSpawn;
            to.projectiles = from.projectiles;
            to.attackID = from.attackID;
            to.player = from.player;
            to.isProjectileGun = from.isProjectileGun;
            to.ignoreWalls = from.ignoreWalls;
            to.unblockable = from.unblockable;
            to.recoil = from.recoil;
            to.recoilMuiltiplier = from.recoilMuiltiplier;
            to.bodyRecoil = from.bodyRecoil;
            to.shake = from.shake;
            to.attackSpeed = from.attackSpeed;
            to.attackSpeedMultiplier = from.attackSpeedMultiplier;
            to.hitMovementMultiplier = from.hitMovementMultiplier;
            to.waveMovement = from.waveMovement;
            to.teleport = from.teleport;
            to.spawnSkelletonSquare = from.spawnSkelletonSquare;
            to.explodeNearEnemyRange = from.explodeNearEnemyRange;
            to.explodeNearEnemyDamage = from.explodeNearEnemyDamage;
            to.cos = from.cos;
            to.chargeSpeedTo = from.chargeSpeedTo;
            to.chargeSpreadTo = from.chargeSpreadTo;
            to.chargeEvenSpreadTo = from.chargeEvenSpreadTo;
            to.chargeNumberOfProjectilesTo = from.chargeNumberOfProjectilesTo;
            to.chargeRecoilTo = from.chargeRecoilTo;
            to.chargeDamageMultiplier = from.chargeDamageMultiplier;
            to.currentCharge = from.currentCharge;
            to.dontAllowAutoFire = from.dontAllowAutoFire;
            to.forceSpecificAttackSpeed = from.forceSpecificAttackSpeed;
            to.lockGunToDefault = from.lockGunToDefault;
            to.overheatMultiplier = from.overheatMultiplier;
            to.useCharge = from.useCharge;
        }
        /// <summary>
        /// Shared clock for visuals and suppression tokens. It returns PhotonNetwork.Time when in a
        /// room or in offline mode, so clients compare against the same network time, and local
        /// Time.time otherwise.
        /// </summary>
        public static double GetSynchronizedTime()
        {
            if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
                return PhotonNetwork.Time;

            return Time.time;
        }
    }
}
