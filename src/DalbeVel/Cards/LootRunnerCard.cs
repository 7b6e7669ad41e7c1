/*
 * Spawns timed buff pickups for the holder of the Loot Runner card and decides who collects them.
 * The card attaches one LootRunnerSpawner per player. On the owner's controlling client, while
 * LootRunnerManager.PointActive is set, the spawner waits a random 1–10 s and picks a clear point
 * inside the camera view. It then broadcasts RPCA_SpawnPickup with a random pickup ID and buff
 * type, which it hands to LootRunnerManager.SpawnPickup. A LootRunnerPickup registers itself by ID
 * in Initialize, bobs and pulses for 10 s, then asks the manager to remove it. A player touching
 * it claims it from their own client, and RPCA_ConsumePickup applies a 10 s buff for the owner or
 * 3 s for anyone else, then removes the pickup by ID.
 */
using System;
using System.Linq;
using ModdingUtils.Extensions;
using DalbeVel.Effects;
using DalbeVel.Helper;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    internal class LootRunnerCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.GetAdditionalData().canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            // Keeps one spawner per player; a second add leaves the existing spawner and its Owner
            // untouched.
            if (player.gameObject.GetComponent<LootRunnerSpawner>() == null)
            {
                var spawner = player.gameObject.AddComponent<LootRunnerSpawner>();
                spawner.Owner = player;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            // Removal destroys the spawner outright; no copy count is kept.
            var spawner = player.gameObject.GetComponent<LootRunnerSpawner>();
            if (spawner != null)
                UnityEngine.Object.Destroy(spawner);
        }

        protected override string GetTitle() => "Loot Runner";
        protected override string GetDescription() =>
            "Pulsing loot spawns every 1-10s. Collect yours for a 10s boost; enemies get a 3s debuff instead.";
        protected override GameObject GetCardArt() => Assets.LootRunnerArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[0];
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "BELTAVIK";
    }

    public class LootRunnerSpawner : MonoBehaviour
    {
        private const float MinSpawnInterval = 1f;
        private const float MaxSpawnInterval = 10f;
        /// <summary>
        /// Upper bound on random positions tried per spawn; if every one is blocked, that spawn is
        /// skipped.
        /// </summary>
        private const int SpawnAttempts = 100;
        /// <summary>
        /// Radius of the circle that must hold no collider on the Default or IgnorePlayer layers.
        /// </summary>
        private const float PlayerClearRadius = 1.1f;

        public Player Owner;
        /// <summary>
        /// Seconds left until the next spawn; it counts down only while the checks in Update pass.
        /// </summary>
        private float spawnTimer;

        private void Start()
        {
            if (Owner == null)
                Owner = GetComponent<Player>();
            // If the point is already running, the first countdown starts here. Otherwise
            // spawnTimer stays 0, and once PointActive is set, the first Update spawns right away
            // unless ResetSpawnTimer has run.
            if (LootRunnerManager.PointActive)
                ResetSpawnTimer();
        }

        private void Update()
        {
            if (!LootRunnerManager.PointActive) return;
            if (Owner == null || Owner.data == null || Owner.data.dead || !Owner.data.isPlaying) return;
            // Only the client controlling the owner, or offline play, counts down, so each pickup
            // is spawned once and then broadcast.
            if (!ShouldSpawnForOwner()) return;

            spawnTimer -= Time.deltaTime;
            if (spawnTimer > 0f) return;

            // The next interval is set before the attempt, so a failed position search still waits
            // a full interval instead of retrying every frame.
            ScheduleNextSpawn();
            TrySpawnPickup();
        }

        private void ScheduleNextSpawn()
        {
            // The float overload of Random.Range can return either end, so intervals run from 1 to
            // 10 s.
            spawnTimer = UnityEngine.Random.Range(MinSpawnInterval, MaxSpawnInterval);
        }

        public void ResetSpawnTimer()
        {
            ScheduleNextSpawn();
        }

        /// <summary>
        /// Spawns at once, skipping the countdown, then starts a fresh interval. It repeats the
        /// owner and authority checks from Update but does not check PointActive.
        /// </summary>
        public void SpawnInitialPickup()
        {
            if (Owner == null || Owner.data == null || Owner.data.dead || !Owner.data.isPlaying) return;
            if (!ShouldSpawnForOwner()) return;
            TrySpawnPickup();
            ScheduleNextSpawn();
        }

        private bool ShouldSpawnForOwner()
        {
            return PhotonNetwork.OfflineMode
                || (Owner != null
                    && Owner.data != null
                    && Owner.data.view != null
                    && Owner.data.view.IsMine);
        }

        private void TrySpawnPickup()
        {
            Vector2? spawnPos = FindSpawnPosition();
            if (!spawnPos.HasValue) return;

            // The integer Random.Range excludes its upper bound, so the type is one of the values
            // 0–4.
            LootRunnerBuffType type = (LootRunnerBuffType)UnityEngine.Random.Range(0, 5);
            // A random ID from 1 to int.MaxValue - 1, which every client uses to find and remove
            // this pickup.
            int pickupId = UnityEngine.Random.Range(1, int.MaxValue);

            if (PhotonNetwork.OfflineMode)
            {
                RPCA_SpawnPickup(pickupId, Owner.playerID, (int)type, spawnPos.Value.x, spawnPos.Value.y);
            }
            else
            {
                NetworkingManager.RPC(
                    typeof(LootRunnerSpawner),
                    nameof(RPCA_SpawnPickup),
                    pickupId,
                    Owner.playerID,
                    (int)type,
                    spawnPos.Value.x,
                    spawnPos.Value.y);
            }
        }

        private Vector2? FindSpawnPosition()
        {
            Camera cam = Camera.main;
            if (cam == null) return null;

            // The search box is 85% of the camera's half height, and its half width scales that by
            // the aspect ratio and by 0.85 again. Example: orthographic size 20 at 16:9 gives
            // halfH 17 and halfW about 25.7.
            float halfH = cam.orthographicSize * 0.85f;
            float halfW = halfH * cam.aspect * 0.85f;
            Vector3 center = cam.transform.position;

            for (int i = 0; i < SpawnAttempts; i++)
            {
                var candidate = new Vector2(
                    center.x + UnityEngine.Random.Range(-halfW, halfW),
                    center.y + UnityEngine.Random.Range(-halfH, halfH));

                if (IsPointSafe(candidate))
                    return candidate;
            }

            return null;
        }

        private static bool IsPointSafe(Vector2 point)
        {
            // OverlapCircle returns one collider within the radius, or null when the circle is
            // empty.
            var hit = Physics2D.OverlapCircle(point, PlayerClearRadius, LayerMask.GetMask("Default", "IgnorePlayer"));
            return hit == null;
        }

        [UnboundRPC]
        public static void RPCA_SpawnPickup(int pickupId, int ownerPlayerId, int buffType, float x, float y)
        {
            // Each receiving client rebuilds the enum and the vector from the plain values sent.
            LootRunnerManager.SpawnPickup(pickupId, ownerPlayerId, (LootRunnerBuffType)buffType, new Vector2(x, y));
        }
    }

    public class LootRunnerPickup : MonoBehaviour
    {
        private const float PickupLifetime = 10f;
        /// <summary>
        /// Buff length when the spawner's owner collects the pickup; anyone else gets
        /// StolenBuffDuration.
        /// </summary>
        private const float OwnerBuffDuration = 10f;
        private const float StolenBuffDuration = 3f;
        private const float BobSpeed = 4f;
        private const float BobDistance = 0.18f;
        private const float PulseSpeed = 6f;
        private const float PulseScale = 0.12f;

        public int PickupId;
        public int OwnerPlayerId;
        public LootRunnerBuffType BuffType;
        public SpriteRenderer HaloRenderer;
        public SpriteRenderer GlowRenderer;
        public SpriteRenderer RingRenderer;
        public SpriteRenderer IconRenderer;

        private float age;
        private Vector3 startPos;
        private Vector3 baseScale;
        /// <summary>
        /// Set on the first claim, so repeated trigger contacts on this client send no more consume
        /// RPCs.
        /// </summary>
        private bool consumed;

        /// <summary>
        /// Takes the current position and scale as the rest pose, so the object must already be
        /// placed and sized before this call. It also registers the pickup with LootRunnerManager
        /// under pickupId.
        /// </summary>
        public void Initialize(int pickupId, int ownerPlayerId, LootRunnerBuffType buffType)
        {
            PickupId = pickupId;
            OwnerPlayerId = ownerPlayerId;
            BuffType = buffType;
            startPos = transform.position;
            baseScale = transform.localScale;
            LootRunnerManager.RegisterPickup(this);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // After 10 s the pickup asks the manager to remove it by ID and skips animating that
            // frame.
            if (age >= PickupLifetime)
            {
                LootRunnerManager.RemovePickup(PickupId);
                return;
            }

            // Uses Time.time rather than age, so all pickups bob in phase, moving up to 0.18 units
            // either way.
            transform.position = startPos + Vector3.up * (Mathf.Sin(Time.time * BobSpeed) * BobDistance);

            // Scale swings between 0.88 and 1.12 times baseScale.
            float pulse = 1f + Mathf.Sin(Time.time * PulseSpeed) * PulseScale;
            transform.localScale = baseScale * pulse;

            // The same sine, remapped to 0–1, drives alpha. At its peak the halo reaches 0.58, the
            // glow 0.62, and the ring and icon full opacity.
            float pulse01 = (Mathf.Sin(Time.time * PulseSpeed) + 1f) * 0.5f;
            if (HaloRenderer != null)
            {
                var c = HaloRenderer.color;
                c.a = Mathf.Lerp(0.42f, 0.58f, pulse01);
                HaloRenderer.color = c;
            }
            if (GlowRenderer != null)
            {
                var c = GlowRenderer.color;
                c.a = Mathf.Lerp(0.42f, 0.62f, pulse01);
                GlowRenderer.color = c;
            }
            if (RingRenderer != null)
            {
                var c = RingRenderer.color;
                c.a = Mathf.Lerp(0.82f, 1f, pulse01);
                RingRenderer.color = c;
            }
            if (IconRenderer != null)
            {
                var c = IconRenderer.color;
                c.a = Mathf.Lerp(0.9f, 1f, pulse01);
                IconRenderer.color = c;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (consumed) return;

            // GetComponentInParent lets a touch by any child collider of a player count.
            Player picker = other.GetComponentInParent<Player>();
            if (picker == null || picker.data == null || picker.data.dead) return;

            // Only the picker's own client claims the pickup, so one touch sends one consume RPC.
            bool getsBuff = PhotonNetwork.OfflineMode
                || ((picker.data.view != null) && picker.data.view.IsMine);
            if (!getsBuff) return;

            consumed = true;
            // Whether the picker's ID matches the owner decides 10 s versus 3 s; the same
            // comparison is passed to the buff as the owner flag.
            float duration = picker.playerID == OwnerPlayerId
                ? OwnerBuffDuration
                : StolenBuffDuration;

            if (PhotonNetwork.OfflineMode)
            {
                RPCA_ConsumePickup(PickupId, picker.playerID, OwnerPlayerId, (int)BuffType, duration);
            }
            else
            {
                NetworkingManager.RPC(
                    typeof(LootRunnerPickup),
                    nameof(RPCA_ConsumePickup),
                    PickupId,
                    picker.playerID,
                    OwnerPlayerId,
                    (int)BuffType,
                    duration);
            }
        }

        [UnboundRPC]
        public static void RPCA_ConsumePickup(int pickupId, int playerId, int ownerPlayerId, int buffType, float duration)
        {
            // Each client looks the picker up by ID; if none is found, no buff is applied, but the
            // pickup is still removed.
            Player picker = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerId);
            if (picker != null)
            {
                // The pick sound plays only on the picker's own client, while the buff is applied
                // on every client that receives the RPC.
                if (PhotonNetwork.OfflineMode
                    || (picker.data != null && picker.data.view != null && picker.data.view.IsMine))
                    BELTAVIKSoundHelper.PlayLootRunnerPick(picker);
                LootRunnerBuffEffect.Apply(picker, (LootRunnerBuffType)buffType, duration, playerId == ownerPlayerId);
            }

            LootRunnerManager.RemovePickup(pickupId);
        }
    }
}
