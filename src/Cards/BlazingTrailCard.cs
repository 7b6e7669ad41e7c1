/*
 * Leaves fire patches on nearby surfaces as a player moves during a battle, scaled by how many
 * Blazing Trail cards the player holds. BlazingTrailCard adds a BlazingTrailEffect component to
 * the player, or raises its stack count if one exists, and RepairAllEffects resyncs that count
 * with the held cards at battle start. The component turns on at the BattleStart hook, or at once
 * if a battle is already running when it starts, and turns off at PointEnd. Each frame it samples
 * points along the path since the last spawn and ray-casts from each to the nearest acceptable
 * surface. There it either reinforces an existing fire of the same owner or places a new one taken
 * from TrailFirePool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using DalbeVel.Extensions;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Per-player component; all trail state lives here, and removing the last stack destroys it,
    /// which also unhooks it in OnDestroy.
    /// </summary>
    public class BlazingTrailEffect : MonoBehaviour
    {
        /// <summary>
        /// Filled by Configure; if still null at Start, it falls back to the Player on the same
        /// GameObject.
        /// </summary>
        public Player owner;
        /// <summary>
        /// Number of Blazing Trail cards held; Configure keeps it at least 1, while OnRemoveCard
        /// decrements it directly.
        /// </summary>
        public int stackCount = 1;

        /// <summary>
        /// When the player moves less than MIN_MOVE_DISTANCE, one fire is attempted at the current
        /// spot every 0.25 s.
        /// </summary>
        private const float SPAWN_INTERVAL_STANDING = 0.25f;
        /// <summary>
        /// Spacing between samples along the path; moving at least this far since the last spawn
        /// triggers path sampling.
        /// </summary>
        private const float MIN_MOVE_DISTANCE = 0.35f;
        /// <summary>
        /// Caps samples per frame: 10 × 0.35 covers 3.5 units, so a jump of 4.2 units gives
        /// ceil(12) → 10 samples spaced 0.42 apart.
        /// </summary>
        private const int MAX_PARTICLES_PER_FRAME = 10;
        private const float BASE_FIRE_DURATION = 5f;
        private const float BURN_DURATION_BASE = 2f;
        private const float BURN_DURATION_PER_STACK = 2f;
        private const float BURN_DAMAGE_PER_TICK = 0.05f;
        /// <summary>
        /// Fire lifetime grows geometrically per extra stack: 3 stacks give 5 × 1.25² = 7.8125 s.
        /// </summary>
        private const float DURATION_MULT_PER_STACK = 1.25f;
        private const float BASE_SURFACE_CHECK_DISTANCE = 0.8f;
        private const float SIZE_CHECK_INTERVAL = 0.5f; // как часто обновлять проверку размера (сек)
        private const float TELEPORT_THRESHOLD = 5f;
        /// <summary>
        /// Squared so it can be compared with sqrMagnitude without a square root; jumps over 5
        /// units are treated as teleports.
        /// </summary>
        private const float TELEPORT_THRESHOLD_SQR = TELEPORT_THRESHOLD * TELEPORT_THRESHOLD;

        private Vector3 lastSpawnPosition;
        private float standingTimer;
        private bool effectEnabled = false;

        // Кэширование
        private static RaycastHit2D[] raycastHitCache = new RaycastHit2D[16];
        /// <summary>
        /// Eight ray directions, down first; because ties in hit distance keep the earlier
        /// direction, a floor below wins over an equally distant wall. The hit buffer above is
        /// static and shared by every instance, so each cast's results are read before the next
        /// cast.
        /// </summary>
        private static readonly Vector2[] raycastDirections = new Vector2[]
        {
            Vector2.down,
            new Vector2(-0.707f, -0.707f), new Vector2(0.707f, -0.707f),
            Vector2.left, Vector2.right,
            new Vector2(-0.707f, 0.707f), new Vector2(0.707f, 0.707f),
            Vector2.up
        };

        /// <summary>
        /// Ray length used by TryFindSurfaceAt, refreshed from player size every
        /// SIZE_CHECK_INTERVAL seconds.
        /// </summary>
        private float currentSurfaceCheckDistance = BASE_SURFACE_CHECK_DISTANCE;
        /// <summary>
        /// Starts at 0, so the first size refresh happens once Time.time reaches 0.5 s.
        /// </summary>
        private float lastSizeCheck = 0f;

        private void Awake()
        {
            // Registered in Awake and removed in OnDestroy, so a destroyed component stops
            // reacting to round events.
            GameModeManager.AddHook("BattleStart", OnBattleStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
        }

        private void Start()
        {
            // Configure normally runs before Start; this fallback covers a component added without
            // it.
            if (owner == null)
                owner = GetComponent<Player>();

            if (owner != null && owner.data != null && owner.data.healthHandler != null)
            {
                // Resetting on revive stops the trail from being drawn from the death spot to the
                // respawn spot.
                owner.data.healthHandler.reviveAction += OnRevive;
            }

            lastSpawnPosition = transform.position;
            TrailFirePool.EnsureInitialized();

            // Если бой уже идёт — активируем сразу
            if (GameManager.instance != null && GameManager.instance.battleOngoing)
            {
                ForceBattleStart();
            }
        }

        private void OnDestroy()
        {
            GameModeManager.RemoveHook("BattleStart", OnBattleStart);
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);

            if (owner != null && owner.data != null && owner.data.healthHandler != null)
            {
                owner.data.healthHandler.reviveAction -= OnRevive;
            }
        }

        private IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            // Resetting the anchor keeps movement between rounds from being filled in as a trail
            // on the first frame.
            effectEnabled = true;
            ResetTrailState();
            yield break;
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            effectEnabled = false;
            // Disabling first keeps Update from spawning new fires while the pool is cleared for
            // the next point.
            TrailFirePool.ReturnAllActive();
            yield break;
        }

        public void Configure(Player player, int stacks)
        {
            owner = player;
            // Clamped so a zero or negative count from the caller still leaves one stack.
            stackCount = Mathf.Max(1, stacks);
        }

        /// <summary>
        /// Shared by Start and RepairAllEffects; it enables the effect without waiting for the
        /// BattleStart hook.
        /// </summary>
        public void ForceBattleStart()
        {
            effectEnabled = true;
            ResetTrailState();
            TrailFirePool.EnsureInitialized();
        }

        private void ResetTrailState()
        {
            // Moves the path anchor to the current position, so the next sample starts from here
            // rather than an old spot.
            lastSpawnPosition = transform.position;
            standingTimer = 0f;
        }

        private void OnRevive()
        {
            ResetTrailState();
        }

        private void Update()
        {
            // Nothing spawns unless the effect is enabled, a battle is running and the owner is
            // alive and not respawning.
            if (!effectEnabled) return;
            if (GameManager.instance == null || !GameManager.instance.battleOngoing) return;
            if (owner == null || owner.data == null) return;
            if (owner.data.dead || (owner.data.healthHandler != null && owner.data.healthHandler.isRespawning)) return;

            Vector3 currentPos = transform.position;

            // Периодическое обновление размера поиска поверхности
            if (Time.time - lastSizeCheck >= SIZE_CHECK_INTERVAL)
            {
                UpdateSurfaceCheckDistance();
                lastSizeCheck = Time.time;
            }

            Vector3 moveDelta = currentPos - lastSpawnPosition;
            float sqrMoveDistance = moveDelta.sqrMagnitude; // sqrMagnitude быстрее

            // A jump over 5 units re-anchors without spawning, so a trail never bridges a teleport
            // or respawn.
            if (sqrMoveDistance > TELEPORT_THRESHOLD_SQR)
            {
                ResetTrailState();
                return;
            }

            float minMoveDistanceSqr = MIN_MOVE_DISTANCE * MIN_MOVE_DISTANCE;

            // Example: moving 0.8 units gives ceil(0.8 / 0.35) = 3 samples at t = 1/3, 2/3 and 1.
            if (sqrMoveDistance >= minMoveDistanceSqr)
            {
                float distance = Mathf.Sqrt(sqrMoveDistance);
                int particlesToSpawn = Mathf.Clamp(Mathf.CeilToInt(distance / MIN_MOVE_DISTANCE), 1, MAX_PARTICLES_PER_FRAME);
                
                for (int i = 0; i < particlesToSpawn; i++)
                {
                    // t runs from 1/n up to 1, so the last sample sits at the current position and
                    // the previous anchor is not sampled again.
                    float t = (float)(i + 1) / particlesToSpawn;
                    Vector3 interpolatedPos = lastSpawnPosition + moveDelta * t;

                    if (TryFindSurfaceAt(interpolatedPos, out Vector3 surfacePoint, out Vector3 surfaceNormal, out Transform surfaceTransform, out string hitInfo))
                    {
                        SpawnFireParticle(surfacePoint, surfaceNormal, surfaceTransform, hitInfo);
                    }
                }
                // The anchor advances even when no surface was found, so gaps in the air are
                // skipped rather than filled later.
                lastSpawnPosition = currentPos;
                standingTimer = 0f;
            }
            else
            {
                standingTimer += Time.deltaTime;
                // Standing still retries at most every 0.25 s; nearby fires are then reinforced by
                // SpawnFireParticle rather than stacked.
                if (standingTimer >= SPAWN_INTERVAL_STANDING)
                {
                    if (TryFindSurfaceAt(currentPos, out Vector3 surfacePoint, out Vector3 surfaceNormal, out Transform surfaceTransform, out string hitInfo))
                    {
                        SpawnFireParticle(surfacePoint, surfaceNormal, surfaceTransform, hitInfo);
                    }
                    standingTimer = 0f;
                }
            }
        }

        /// <summary>
        /// Пересчитываем distance проверки на основе размера игрока.
        /// Возвращаем результат к базовому при следующем вызове — уменьшение работает
        /// т.к. localScale каждый раз читается заново.
        /// </summary>
        private void UpdateSurfaceCheckDistance()
        {
            if (owner == null || owner.data == null) return;

            // Uses the larger of sizeMultiplier and the transform's x/y scale. Size 1 gives 0.8 +
            // 0.3 = 1.1 units, size 2 gives 1.9, and the 8-unit cap is reached at size 9.625.
            float playerSize = 1f;
            CharacterStatModifiers stats = owner.data.stats;
            if (stats != null)
            {
                playerSize = stats.sizeMultiplier;
            }

            float localScaleMax = Mathf.Max(transform.localScale.x, transform.localScale.y);
            if (localScaleMax > playerSize)
            {
                playerSize = localScaleMax;
            }
            // Минимум — базовое расстояние (размер 1.0), максимум — значение для гигантского игрока
            currentSurfaceCheckDistance = BASE_SURFACE_CHECK_DISTANCE * playerSize + 0.3f;
            // The lower clamp only matters for sizes below 0.625, where the formula would fall
            // under 0.8.
            currentSurfaceCheckDistance = Mathf.Clamp(currentSurfaceCheckDistance, BASE_SURFACE_CHECK_DISTANCE, 8f);
        }

        /// <summary>
        /// Casts all eight rays and keeps the closest valid hit across every direction; out values
        /// keep their defaults and the method returns false when none qualifies.
        /// </summary>
        private bool TryFindSurfaceAt(Vector3 position, out Vector3 surfacePoint, out Vector3 surfaceNormal, out Transform surfaceTransform, out string hitInfo)
        {
            surfacePoint = Vector3.zero;
            surfaceNormal = Vector3.up;
            surfaceTransform = null;
            hitInfo = "";

            Vector2 pos2D = position;
            float bestDistance = float.MaxValue;
            Vector2 bestPoint = Vector2.zero;
            Vector2 bestNormal = Vector2.up;
            Transform bestTransform = null;
            string bestObjName = "";
            int bestDirIndex = -1;

            for (int dirIdx = 0; dirIdx < raycastDirections.Length; dirIdx++)
            {
                Vector2 checkDir = raycastDirections[dirIdx];
                
                // Only the first 16 hits per ray fit in the shared buffer; further hits along that
                // ray are dropped.
                int hitCount = Physics2D.RaycastNonAlloc(pos2D, checkDir, raycastHitCache, currentSurfaceCheckDistance);

                // Проходим только по фактическим результатам
                for (int i = 0; i < hitCount; i++)
                {
                    ref RaycastHit2D hit = ref raycastHitCache[i];
                    if (!IsValidSurface(ref hit)) continue;

                    float normalAlignment = Vector2.Dot(checkDir, hit.normal);
                    // Keeps only hits whose normal points back against the ray; a grazing hit with
                    // a dot of exactly 0 is rejected too.
                    if (normalAlignment >= 0) continue;

                    // Strict comparison keeps the earlier direction on equal distances.
                    if (hit.distance < bestDistance)
                    {
                        bestDistance = hit.distance;
                        bestPoint = hit.point;
                        bestNormal = hit.normal;
                        bestTransform = hit.collider.transform;
                        bestObjName = hit.collider.gameObject.name;
                        bestDirIndex = dirIdx;
                    }
                }
            }

            // bestDirIndex stays -1 only when no ray produced an accepted hit.
            if (bestDirIndex >= 0)
            {
                surfacePoint = bestPoint;
                surfaceNormal = bestNormal;
                surfaceTransform = bestTransform;
                hitInfo = $"dir={bestDirIndex} dist={bestDistance:F3} normal=({bestNormal.x:F2},{bestNormal.y:F2}) obj={bestObjName}";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects triggers, background objects, players, projectiles, bodies moving faster than 10
        /// units/s (sqrMagnitude 100) and anything with MoveTransform on itself or a parent.
        /// </summary>
        private bool IsValidSurface(ref RaycastHit2D hit)
        {
            Collider2D col = hit.collider;
            if (col == null || col.isTrigger) return false;

            GameObject go = col.gameObject;
            int layer = go.layer;
            string layerName = LayerMask.LayerToName(layer);

            if (layerName == "BackgroundObject") return false;
            if (go.name.Contains("_BG")) return false;
            if (col.GetComponent<Player>() != null) return false;
            if (col.GetComponentInParent<Player>() != null) return false;
            if (col.GetComponent<ProjectileHit>() != null) return false;
            if (col.GetComponentInParent<ProjectileHit>() != null) return false;
            if (layerName == "Projectile") return false;

            string name = go.name.ToLower();
            // Name checks are case-insensitive because the name is lowered first; any name
            // containing "shot" is excluded as well.
            if (name.Contains("bullet") || name.Contains("projectile") || name.Contains("shot")) return false;

            Rigidbody2D rb = col.attachedRigidbody;
            if (rb != null && rb.velocity.sqrMagnitude > 100f) return false;

            if (col.GetComponent<MoveTransform>() != null) return false;
            if (col.GetComponentInParent<MoveTransform>() != null) return false;

            return true;
        }

        private void SpawnFireParticle(Vector3 surfacePosition, Vector3 surfaceNormal, Transform surfaceTransform, string hitInfo)
        {
            // Lifted 0.02 units off the surface along its normal.
            Vector3 fireSpawnPos = surfacePosition + surfaceNormal * 0.02f;

            // Within 0.5 units of a fire owned by the same player, that fire is reinforced and no
            // new one is placed, which keeps standing still from piling up fires.
            TrailFire existingFire = TrailFire.FindNearestFire(fireSpawnPos, 0.5f, owner.playerID);
            if (existingFire != null)
            {
                existingFire.Reinforce();
                return;
            }

            float totalDuration = BASE_FIRE_DURATION * Mathf.Pow(DURATION_MULT_PER_STACK, stackCount - 1);
            if (owner != null && owner.GetComponent<ScorchEffect>() != null)
            {
                // A ScorchEffect on the owner adds a flat 2 s on top of the stacked lifetime, for
                // example 7.8125 + 2 = 9.8125 s at 3 stacks.
                totalDuration += 2f;
            }
            // Burn grows linearly: 3 stacks give 2 + 2 × 2 = 6 s.
            float burnDuration = BURN_DURATION_BASE + BURN_DURATION_PER_STACK * (stackCount - 1);

            // Turns the fire so its local up matches the normal: a floor normal (0,1) gives 90 −
            // 90 = 0°, and a wall normal (1,0) gives −90°.
            float fireRotation = Mathf.Atan2(surfaceNormal.y, surfaceNormal.x) * Mathf.Rad2Deg - 90f;

            TrailFire fire = TrailFirePool.Get();
            // Unparented and reset first so the world position and rotation set below are not
            // distorted by a previous parent's scale.
            fire.transform.SetParent(null, false);
            fire.transform.localScale = Vector3.one;
            fire.transform.position = fireSpawnPos;
            fire.transform.rotation = Quaternion.Euler(0f, 0f, fireRotation);
            // Parented with worldPositionStays true, so the fire keeps its placement and then
            // follows a moving surface.
            if (surfaceTransform != null) fire.transform.SetParent(surfaceTransform, true);

            fire.Activate(owner, totalDuration, burnDuration, BURN_DAMAGE_PER_TICK);
        }
    }

    /// <summary>
    /// Card is stackable; each copy adds one stack to the shared BlazingTrailEffect on the player.
    /// </summary>
    public class BlazingTrailCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            BlazingTrailEffect effect = player.gameObject.GetComponent<BlazingTrailEffect>();
            int previousStacks = 0;
            if (effect == null)
            {
                effect = player.gameObject.AddComponent<BlazingTrailEffect>();
            }
            else
            {
                previousStacks = effect.stackCount;
            }
            // A new component starts from 0, so the first card configures 1 stack and each further
            // copy adds one.
            effect.Configure(player, previousStacks + 1);

            // Blazing Trail is on the player now: Scorch may be offered.
            ScorchHelper.CheckUnlockScorch(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            bool isLastStack = true;
            BlazingTrailEffect effect = player.gameObject.GetComponent<BlazingTrailEffect>();
            if (effect != null)
            {
                // Decremented without Configure's clamp, so reaching 0 removes the component
                // entirely.
                effect.stackCount--;
                isLastStack = effect.stackCount <= 0;
                if (isLastStack)
                {
                    // Removing a card with no component present still reports the last stack to
                    // ScorchHelper.
                    Object.Destroy(effect);
                }
            }

            ScorchHelper.CheckLockScorchOnStackRemove(player, isLastStack);
        }

        /// <summary>
        /// Battle start: make every player's trail match the Blazing Trail cards they hold.
        /// </summary>
        public static IEnumerator RepairAllEffects(IGameModeHandler gm)
        {
            // Skipped when no player list exists. Otherwise each player's component is created,
            // reconfigured or destroyed to match the count CardCheck reports.
            if (PlayerManager.instance == null || PlayerManager.instance.players == null)
                yield break;

            // Iterates a copy so the player list can change while effects are being added or
            // destroyed.
            foreach (Player p in PlayerManager.instance.players.ToArray())
            {
                if (p == null) continue;

                int stacks = CardCheck.AmountFromAllowedMods(p, "Blazing Trail");
                BlazingTrailEffect effect = p.gameObject.GetComponent<BlazingTrailEffect>();

                if (stacks > 0)
                {
                    if (effect == null)
                    {
                        effect = p.gameObject.AddComponent<BlazingTrailEffect>();
                    }
                    effect.Configure(p, stacks);
                    // Enables the trail immediately, since this runs during battle start and
                    // cannot rely on the hook order.
                    effect.ForceBattleStart();
                }
                else if (effect != null)
                {
                    Object.Destroy(effect);
                }
            }
        }

        protected override string GetTitle() => "Blazing Trail";
        protected override string GetDescription() => "Leave a trail of fire behind you that burns enemies who touch it.";
        protected override GameObject GetCardArt() => Assets.BlazingTrailArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Display values match the 1-stack constants: 5 s fire lifetime and 2 s burn.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                positive = true,
                stat = "Fire Duration",
                amount = "5s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Burn",
                amount = "2s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
