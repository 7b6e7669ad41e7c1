/*
 * Implements a health-stealing effect in which the owner's shots take raw (multiplier-free) health
 * from other players and add it to the owner's max health. The tracker tags each fired projectile
 * with a per-frame shot ID so each target is drained once per shot. It sizes the steal and caps
 * the running total at twice the owner's raw max health recorded at point start. On the transfer
 * RPC, per-player ledger components record the amount by source player ID: the owner's maxHealth
 * rises, and the victim's health is held under a lowered virtual cap, enforced by a Harmony patch
 * on HealthHandler.Heal and every LateUpdate. Point and round hooks clear all entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using CooldownUI = CooldownUILib.CooldownUI;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Sits on the owner's object, counts raw HP stolen since the last reset and removes itself
    /// once the player no longer holds a card named "Reaper".
    /// </summary>
    public class ReaperSoulTracker : MonoBehaviour
    {
        private Player player;
        private CharacterData data;

        public int cardCount = 0;
        /// <summary>
        /// The gun whose projectile event is subscribed, kept together with the exact delegate so
        /// the same handler can later be removed.
        /// </summary>
        private Gun trackedGun;
        private System.Action<GameObject> shootAction;
        /// <summary>
        /// Advances once per frame that spawns a projectile, so every projectile spawned in the
        /// same frame shares one shot ID; lastProjectileFrame of -1 means none spawned since the
        /// last reset.
        /// </summary>
        private int currentShotID = 0;
        private int lastProjectileFrame = -1;
        /// <summary>
        /// Maps shot ID to the player IDs already drained by that shot; only about the last 25
        /// shots are kept.
        /// </summary>
        private readonly Dictionary<int, HashSet<int>> targetsHitByShot = new Dictionary<int, HashSet<int>>();

        // Кап = 2x от невозмущённого maxHP
        private const float STEAL_CAP_MULTIPLIER = 2f;

        // Суммарные сырые HP, украденные в текущем раунде (копятся при каждой краже)
        private float totalStolenRawHP  = 0f;
        // Невозмущённый maxHP, сохраняем в начале каждого очка (для расчёта кап)
        private float baseRawMaxHP = 0f;

        // Кап зависит от невозмущённого maxHP (стабильный, не меняется при уроне)
        private float StealCap => baseRawMaxHP > 0f ? baseRawMaxHP * STEAL_CAP_MULTIPLIER : float.MaxValue;

        private CooldownUI cooldownUI;
        private static readonly Color SOUL_COLOR = new Color(0.9f, 0.2f, 0.2f);

        /// <summary>
        /// A null owner falls back to components on this object only when no player is known yet;
        /// the gun subscription happens either way.
        /// </summary>
        public void Initialize(Player owner, Gun ownerGun)
        {
            if (owner != null)
            {
                player = owner;
                data = owner.data;
            }
            else if (player == null)
            {
                player = GetComponent<Player>();
                data   = GetComponent<CharacterData>();
            }

            AttachShootMarker(ownerGun);
        }

        /// <summary>
        /// Hooks are registered here and removed in Cleanup, so each tracker receives point and
        /// round events only while it exists.
        /// </summary>
        private void Start()
        {
            if (player == null) player = GetComponent<Player>();
            if (data   == null) data   = GetComponent<CharacterData>();

            GameModeManager.AddHook("PointStart", OnPointStart);
            GameModeManager.AddHook("PointEnd",   OnPointEnd);
            GameModeManager.AddHook("RoundEnd",   OnRoundEnd);

            cooldownUI = CooldownUI.Create(base.transform, 1f);

            cooldownUI.SetIcon("☠", SOUL_COLOR);
        }

        /// <summary>
        /// Returns early when already subscribed to this gun; otherwise drops any earlier
        /// subscription first, so the handler is never attached twice or to two guns at once.
        /// </summary>
        private void AttachShootMarker(Gun gun)
        {
            if (gun == null) return;
            if (trackedGun == gun && shootAction != null) return;

            DetachShootMarker();
            trackedGun = gun;
            shootAction = MarkProjectileShot;
            trackedGun.ShootPojectileAction += shootAction;
        }

        private void DetachShootMarker()
        {
            if (trackedGun != null && shootAction != null)
                trackedGun.ShootPojectileAction -= shootAction;
            trackedGun = null;
            shootAction = null;
        }

        /// <summary>
        /// Reuses a marker already on the projectile and stamps it with the owner's player ID and
        /// the current shot ID.
        /// </summary>
        private void MarkProjectileShot(GameObject projectile)
        {
            if (projectile == null || player == null) return;

            ReaperProjectileMarker marker = projectile.GetComponent<ReaperProjectileMarker>();
            if (marker == null) marker = projectile.AddComponent<ReaperProjectileMarker>();
            marker.Initialize(player.playerID, GetShotIDForProjectileSpawn());
        }

        /// <summary>
        /// Example: three pellets spawned in frame 100 after shot 4 all receive ID 5, and the first
        /// projectile in frame 101 gets 6; pruning runs only when a new ID is started.
        /// </summary>
        private int GetShotIDForProjectileSpawn()
        {
            if (Time.frameCount != lastProjectileFrame)
            {
                lastProjectileFrame = Time.frameCount;
                currentShotID++;
                PruneShotHistory();
            }
            return currentShotID;
        }

        /// <summary>
        /// Returns true the first time a target is seen for a shot and records it, and false on
        /// every later hit from that shot; a negative shot ID falls back to the current one, and
        /// missing entries are created on demand.
        /// </summary>
        public bool TryConsumeTargetForShot(int shotID, int targetPlayerID)
        {
            if (shotID < 0) shotID = currentShotID;
            if (!targetsHitByShot.TryGetValue(shotID, out HashSet<int> hitTargets))
            {
                hitTargets = new HashSet<int>();
                targetsHitByShot[shotID] = hitTargets;
            }

            if (hitTargets.Contains(targetPlayerID)) return false;
            hitTargets.Add(targetPlayerID);
            return true;
        }

        /// <summary>
        /// Example: with currentShotID 30 the limit is 6, so IDs 0 to 5 are removed and 6 to 30
        /// stay; nothing is pruned while the current ID is 24 or less.
        /// </summary>
        private void PruneShotHistory()
        {
            int minShotID = currentShotID - 24;
            if (minShotID <= 0 || targetsHitByShot.Count == 0) return;

            List<int> staleShots = targetsHitByShot.Keys.Where(shotID => shotID < minShotID).ToList();
            foreach (int staleShot in staleShots)
                targetsHitByShot.Remove(staleShot);
        }

        /// <summary>
        /// All ledgers are cleared before the raw max HP is read, so the owner's earlier bonus is
        /// already taken off maxHealth and the new cap is based on unboosted health.
        /// </summary>
        private System.Collections.IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ReaperHealthLedger.ClearAllFromAll();
            ApplyReset();
            if (data != null) baseRawMaxHP = ReaperHealthMath.GetRawMaxHealth(data);
            yield break;
        }
        /// <summary>
        /// Resets counters but keeps baseRawMaxHP, so the cap stays at the value recorded at the
        /// last point start.
        /// </summary>
        private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ApplyReset();
            yield break;
        }
        private System.Collections.IEnumerator OnRoundEnd(IGameModeHandler gm)
        {
            ApplyReset();
            yield break;
        }

        // ==========================================================
        // ПРИЁМ ПАКЕТОВ ОТ СЕРВЕРА
        // ==========================================================
        [PunRPC]
        public void RPCA_GARRALOR_ReaperTransfer(int targetPlayerID, float rawSteal)
        {
            // References are resolved here too, so this handler does not depend on Initialize or
            // Start having run on this client.
            if (player == null) player = GetComponent<Player>();
            if (data == null)   data = player != null ? player.data : GetComponent<CharacterData>();
            if (player == null || data == null) return;

            // The amount is clamped again against this instance's own running total, so it can
            // shrink or become zero once the cap is reached.
            rawSteal = ClampSteal(rawSteal);
            if (rawSteal <= 0f) return;

            // Targets are looked up by player ID; if the player or its data is gone, nothing is
            // applied and nothing is counted.
            Player targetPlayer = PlayerManager.instance.players.FirstOrDefault(p => p != null && p.playerID == targetPlayerID);
            if (targetPlayer == null || targetPlayer.data == null) return;

            // Both ledger entries are keyed by the owner's player ID, which lets ApplyReset undo
            // the owner's bonus and every victim's penalty with one ClearSourceFromAll call.
            ReaperHealthLedger ownerLedger = player.gameObject.GetOrAddComponent<ReaperHealthLedger>();
            ownerLedger.ApplyOwnerBonus(player.playerID, rawSteal);

            ReaperHealthLedger targetLedger = targetPlayer.gameObject.GetOrAddComponent<ReaperHealthLedger>();
            targetLedger.ApplyVictimPenalty(player.playerID, rawSteal);

            AddStolenHP(rawSteal);
        }

        /// <summary>
        /// Example: raw HP 80, raw max 100 and existing penalties of 10 give a virtual max of 90,
        /// so 65 is stealable above the 25 reserve. The soul is max(80 × 0.15, 1) = 12, then
        /// min(12, 65) = 12, then clamped by the owner's cap. A virtual max of 25 or less yields 0.
        /// </summary>
        public float CalculateRawSteal(CharacterData targetData)
        {
            if (targetData == null) return 0f;

            float targetRawHp = ReaperHealthMath.GetRawHealth(targetData);
            float targetRawMaxHp = ReaperHealthMath.GetRawMaxHealth(targetData);
            float targetCursedPenaltyRaw = ReaperHealthLedger.GetTotalVictimPenaltyRaw(targetData);
            float targetVirtualMaxHp = Mathf.Max(0f, targetRawMaxHp - targetCursedPenaltyRaw);

            // Жертва сохраняет минимум 25 HP от своего (уже уменьшенного) персонального MaxHP
            float rawStealableAboveReserve = Mathf.Max(0f, targetVirtualMaxHp - 25f);
            float targetSoulSize = Mathf.Max(targetRawHp * 0.15f, 1f);
            targetSoulSize = Mathf.Min(targetSoulSize, rawStealableAboveReserve);

            return ClampSteal(targetSoulSize);
        }
        /// <summary>
        /// Only limits and never records. Example: cap 200 with 195 already stolen turns a request
        /// of 12 into 5, and with 200 stolen it returns 0; with no recorded base the cap is
        /// float.MaxValue.
        /// </summary>
        public float ClampSteal(float steal)
        {
            float cap = StealCap;
            if (totalStolenRawHP >= cap) return 0f;
            return Mathf.Min(steal, cap - totalStolenRawHP);
        }
        /// <summary>
        /// Adds without clamping, so callers pass amounts already run through ClampSteal.
        /// </summary>
        public void AddStolenHP(float steal)
        {
            totalStolenRawHP += steal;
            UpdateUI();
        }
        /// <summary>
        /// Removes this player's bonus and penalties from every ledger and restarts shot IDs at 0;
        /// baseRawMaxHP is left unchanged.
        /// </summary>
        public void ApplyReset()
        {
            if (player != null) ReaperHealthLedger.ClearSourceFromAll(player.playerID);

            totalStolenRawHP = 0f;
            targetsHitByShot.Clear();
            currentShotID = 0;
            lastProjectileFrame = -1;

            if (cooldownUI != null) cooldownUI.Hide();
        }

        /// <summary>
        /// The UI is hidden while dead or when nothing is stolen, because &amp;&amp; binds tighter
        /// than ||.
        /// </summary>
        private void UpdateUI()
        {
            if (cooldownUI == null) return;
            if (data != null && data.dead || totalStolenRawHP <= 0f)
            {
                cooldownUI.Hide();
                return;
            }

            // The 0.5 margin absorbs float drift. Example: cap 200 and a total of 199.6 show "+200
            // MAX" in red.
            bool atMax = totalStolenRawHP >= StealCap - 0.5f;
            string capText = atMax
                ? $"+{Mathf.RoundToInt(totalStolenRawHP)} MAX"
                : $"+{Mathf.RoundToInt(totalStolenRawHP)}";
            cooldownUI.ShowText(capText, atMax ? Color.red : SOUL_COLOR);
        }

        /// <summary>
        /// With no player the tracker is only cleaned up, not destroyed; Destroy(this) leads to
        /// OnDestroy, which runs Cleanup.
        /// </summary>
        private void Update()
        {
            if (player == null)
            {
                Cleanup();
                return;
            }

            if (!PlayerStillHasReaper())
            {
                Destroy(this);
                return;
            }

            if (data != null && data.dead)
            {
                if (cooldownUI != null) cooldownUI.Hide();
                return;
            }

            if (totalStolenRawHP > 0f) UpdateUI();
        }

        /// <summary>
        /// Returns true when the card list is unavailable, so missing data never removes the
        /// tracker; the match is on the exact card name.
        /// </summary>
        private bool PlayerStillHasReaper()
        {
            if (data?.currentCards == null) return true;
            return data.currentCards.Any(card => card != null && card.cardName == "Reaper");
        }

        /// <summary>
        /// Reverts ledger entries and counters, unsubscribes from the gun and the game-mode hooks,
        /// and destroys the UI object.
        /// </summary>
        private void Cleanup()
        {
            ApplyReset();
            DetachShootMarker();
            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("PointEnd",   OnPointEnd);
            GameModeManager.RemoveHook("RoundEnd",   OnRoundEnd);

            if (cooldownUI != null)
            {
                Object.Destroy(cooldownUI.gameObject);
                cooldownUI = null;
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }
    }

    /// <summary>
    /// Lives on any player that has gained or lost health this way and stores raw amounts per
    /// source player, so each source can be reverted on its own.
    /// </summary>
    public class ReaperHealthLedger : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by all ledgers, so ClearSourceFromAll and ClearAllFromAll can reach
        /// every live instance.
        /// </summary>
        private static readonly HashSet<ReaperHealthLedger> activeLedgers = new HashSet<ReaperHealthLedger>();

        private Player player;
        private CharacterData data;
        private CooldownUI victimCooldownUI;
        private static readonly Color VICTIM_COLOR = new Color(0.7f, 0.1f, 0.9f);

        /// <summary>
        /// The owner bonus is added to maxHealth directly. The victim penalty never touches
        /// maxHealth and only lowers the virtual cap on current health.
        /// </summary>
        private readonly Dictionary<int, float> ownerBonusRawBySource = new Dictionary<int, float>();
        private readonly Dictionary<int, float> victimPenaltyRawBySource = new Dictionary<int, float>();
        /// <summary>
        /// Initialize runs from Awake, Start and most public methods, so this flag keeps the hooks
        /// from being added more than once.
        /// </summary>
        private bool hooksRegistered = false;

        private void Awake()
        {
            Initialize();
        }

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (player == null) player = GetComponent<Player>();
            if (data == null) data = player != null ? player.data : GetComponent<CharacterData>();

            activeLedgers.Add(this);

            if (hooksRegistered) return;

            GameModeManager.AddHook("PointStart", OnPointStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
            GameModeManager.AddHook("RoundEnd", OnRoundEnd);
            hooksRegistered = true;
        }

        /// <summary>
        /// Only the raw amount is stored. Example: raw 12 under an active multiplier of 2 adds 24
        /// to maxHealth, with a floor of 1. Mass and size are then reconfigured for the new
        /// maximum.
        /// </summary>
        public void ApplyOwnerBonus(int sourcePlayerID, float rawAmount)
        {
            Initialize();
            if (data == null || rawAmount <= 0f) return;

            float currentDelta = ReaperHealthMath.ToCurrentDelta(data, rawAmount);
            if (currentDelta <= 0f) return;

            data.maxHealth = Mathf.Max(1f, data.maxHealth + currentDelta);
            AddRaw(ownerBonusRawBySource, sourcePlayerID, rawAmount);
            ReaperHealthMath.ConfigureMassAndSize(data);
            ClampHealthToVirtualCap();
        }

        /// <summary>
        /// The penalty is only recorded; its effect comes from clamping current health to the
        /// lowered virtual cap.
        /// </summary>
        public void ApplyVictimPenalty(int sourcePlayerID, float rawAmount)
        {
            Initialize();
            if (data == null || rawAmount <= 0f) return;

            AddRaw(victimPenaltyRawBySource, sourcePlayerID, rawAmount);
            ClampHealthToVirtualCap();
            UpdateVictimUI();
        }

        /// <summary>
        /// Subtracts the source's bonus from maxHealth at the current multiplier and pulls health
        /// down to match. Dropping a penalty lifts the cap, and mass and size are recomputed only
        /// when maxHealth changed.
        /// </summary>
        public void ClearSource(int sourcePlayerID)
        {
            Initialize();
            if (data == null) return;

            bool changed = false;
            bool needsResize = false;

            if (ownerBonusRawBySource.TryGetValue(sourcePlayerID, out float bonusRaw))
            {
                float currentDelta = ReaperHealthMath.ToCurrentDelta(data, bonusRaw);
                data.maxHealth = Mathf.Max(1f, data.maxHealth - currentDelta);
                if (data.health > data.maxHealth) data.health = data.maxHealth;

                ownerBonusRawBySource.Remove(sourcePlayerID);
                changed = true;
                needsResize = true;
            }

            if (victimPenaltyRawBySource.ContainsKey(sourcePlayerID))
            {
                victimPenaltyRawBySource.Remove(sourcePlayerID);
                changed = true;
            }

            if (!changed) return;

            if (needsResize) ReaperHealthMath.ConfigureMassAndSize(data);
            ClampHealthToVirtualCap();
            UpdateVictimUI();
        }

        /// <summary>
        /// Keys are copied to a list first because ClearSource removes entries from both
        /// dictionaries.
        /// </summary>
        public void ClearAll()
        {
            List<int> sourceIDs = ownerBonusRawBySource.Keys
                .Concat(victimPenaltyRawBySource.Keys)
                .Distinct()
                .ToList();

            foreach (int sourceID in sourceIDs)
                ClearSource(sourceID);
        }

        /// <summary>
        /// Clears copies of the registered set and then ledgers found on current players, so a
        /// ledger missing from the set is still reached. A second pass over the same ledger finds
        /// nothing and returns early.
        /// </summary>
        public static void ClearSourceFromAll(int sourcePlayerID)
        {
            foreach (ReaperHealthLedger ledger in activeLedgers.ToList())
            {
                if (ledger != null) ledger.ClearSource(sourcePlayerID);
            }

            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;
            foreach (Player candidate in PlayerManager.instance.players)
            {
                if (candidate == null) continue;
                ReaperHealthLedger ledger = candidate.GetComponent<ReaperHealthLedger>();
                if (ledger != null) ledger.ClearSource(sourcePlayerID);
            }
        }

        public static void ClearAllFromAll()
        {
            foreach (ReaperHealthLedger ledger in activeLedgers.ToList())
            {
                if (ledger != null) ledger.ClearAll();
            }

            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;
            foreach (Player candidate in PlayerManager.instance.players)
            {
                if (candidate == null) continue;
                ReaperHealthLedger ledger = candidate.GetComponent<ReaperHealthLedger>();
                if (ledger != null) ledger.ClearAll();
            }
        }

        /// <summary>
        /// A missing key reads as 0, so the first amount creates the entry and later ones
        /// accumulate.
        /// </summary>
        private static void AddRaw(Dictionary<int, float> valuesBySource, int sourcePlayerID, float rawAmount)
        {
            valuesBySource.TryGetValue(sourcePlayerID, out float current);
            valuesBySource[sourcePlayerID] = current + rawAmount;
        }

        private System.Collections.IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ClearAll();
            yield break;
        }

        private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ClearAll();
            yield break;
        }

        private System.Collections.IEnumerator OnRoundEnd(IGameModeHandler gm)
        {
            ClearAll();
            yield break;
        }

        /// <summary>
        /// The victim UI is created on the first penalty and shows the rounded negative total; it
        /// is hidden when there is no penalty or the player is dead.
        /// </summary>
        private void UpdateVictimUI()
        {
            float totalVictimPenalty = victimPenaltyRawBySource.Values.Sum();
            if (totalVictimPenalty <= 0f || data != null && data.dead)
            {
                if (victimCooldownUI != null) victimCooldownUI.Hide();
                return;
            }

            if (victimCooldownUI == null)
            {
                victimCooldownUI = CooldownUI.Create(base.transform, 1f);
                victimCooldownUI.SetIcon("☠", VICTIM_COLOR);
            }

            victimCooldownUI.ShowText($"-{Mathf.RoundToInt(totalVictimPenalty)}", VICTIM_COLOR);
        }

        /// <summary>
        /// Looks for the ledger on the Player object when there is one, otherwise on the
        /// CharacterData object; returns 0 without a ledger.
        /// </summary>
        public static float GetTotalVictimPenaltyRaw(CharacterData targetData)
        {
            if (targetData == null) return 0f;
            Player targetPlayer = targetData.player;
            ReaperHealthLedger ledger = targetPlayer != null
                ? targetPlayer.GetComponent<ReaperHealthLedger>()
                : targetData.GetComponent<ReaperHealthLedger>();

            return ledger != null ? ledger.TotalVictimPenaltyRaw : 0f;
        }

        public float TotalVictimPenaltyRaw => victimPenaltyRawBySource.Values.Sum();

        /// <summary>
        /// Example: raw max 100 with penalties of 90 gives max(25, 10) = 25, which stays 25 after
        /// the raw-max limit; under multiplier 1.5 that is 37.5 current health. A raw max below 25
        /// caps at the raw max itself.
        /// </summary>
        public float GetCurrentVirtualCap()
        {
            Initialize();
            if (data == null) return 0f;

            float rawMaxHealth = ReaperHealthMath.GetRawMaxHealth(data);
            float rawVirtualCap = Mathf.Max(25f, rawMaxHealth - TotalVictimPenaltyRaw);
            rawVirtualCap = Mathf.Min(rawVirtualCap, rawMaxHealth);
            return ReaperHealthMath.ToCurrentDelta(data, rawVirtualCap);
        }

        /// <summary>
        /// Heals pass unchanged without a penalty. Example: cap 60, health 55 and heal 20 return 5,
        /// and health of 59.995 returns 0.
        /// </summary>
        public float ClampHealAmount(float healAmount)
        {
            if (healAmount <= 0f || TotalVictimPenaltyRaw <= 0f) return healAmount;

            Initialize();
            if (data == null) return healAmount;

            float currentCap = GetCurrentVirtualCap();
            float remainingToCap = currentCap - data.health;
            if (remainingToCap <= 0.01f) return 0f;

            return Mathf.Min(healAmount, remainingToCap);
        }

        /// <summary>
        /// Does nothing without a penalty or when the computed cap is not positive.
        /// </summary>
        public void ClampHealthToVirtualCap()
        {
            if (TotalVictimPenaltyRaw <= 0f) return;

            Initialize();
            if (data == null) return;

            float currentCap = GetCurrentVirtualCap();
            if (currentCap <= 0f) return;
            if (data.health > currentCap) data.health = currentCap;
        }

        /// <summary>
        /// Re-clamps each frame, so health raised by paths other than Heal is still pulled back
        /// under the cap.
        /// </summary>
        private void LateUpdate()
        {
            ClampHealthToVirtualCap();
        }

        /// <summary>
        /// Reverts every entry this ledger holds, leaves the shared set, unregisters hooks and
        /// destroys the victim UI.
        /// </summary>
        private void OnDestroy()
        {
            ClearAll();
            activeLedgers.Remove(this);

            if (hooksRegistered)
            {
                GameModeManager.RemoveHook("PointStart", OnPointStart);
                GameModeManager.RemoveHook("PointEnd", OnPointEnd);
                GameModeManager.RemoveHook("RoundEnd", OnRoundEnd);
                hooksRegistered = false;
            }

            if (victimCooldownUI != null)
            {
                Destroy(victimCooldownUI.gameObject);
                victimCooldownUI = null;
            }
        }
    }

    /// <summary>
    /// The prefix shrinks the heal through the ref parameter and the postfix clamps health
    /// afterwards; objects without a ledger are unaffected.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "Heal")]
    internal static class ReaperVirtualHealthCapHealPatch
    {
        [HarmonyLib.HarmonyPrefix]
        private static void Prefix(HealthHandler __instance, ref float healAmount)
        {
            if (__instance == null || healAmount <= 0f) return;

            ReaperHealthLedger ledger = __instance.GetComponent<ReaperHealthLedger>();
            if (ledger == null) return;

            healAmount = ledger.ClampHealAmount(healAmount);
        }

        [HarmonyLib.HarmonyPostfix]
        private static void Postfix(HealthHandler __instance)
        {
            if (__instance == null) return;

            ReaperHealthLedger ledger = __instance.GetComponent<ReaperHealthLedger>();
            if (ledger != null) ledger.ClampHealthToVirtualCap();
        }
    }

    /// <summary>
    /// Raw health is current health divided by the product of active temporary health multipliers;
    /// raw deltas are multiplied back to convert them.
    /// </summary>
    internal static class ReaperHealthMath
    {
        /// <summary>
        /// The lower bound keeps the divisor in GetRawHealth and GetRawMaxHealth above zero.
        /// </summary>
        private const float MIN_MULTIPLIER = 0.0001f;
        private static readonly BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// These fields are read by reflection at any visibility; if a field is not found, the
        /// FieldInfo is null and IsActive reports that effect type as inactive.
        /// </summary>
        private static readonly FieldInfo StatsAfterDealingDamageIsOn = typeof(StatsAfterDealingDamage).GetField("isOn", InstanceFlags);
        private static readonly FieldInfo StatsWhenFullHPIsOn = typeof(StatsWhenFullHP).GetField("isOn", InstanceFlags);
        private static readonly FieldInfo AbyssalCountdownIsOn = typeof(AbyssalCountdown).GetField("isAbyssalForm", InstanceFlags);

        public static float GetRawHealth(CharacterData data)
        {
            if (data == null) return 0f;
            return data.health / GetActiveHealthMultiplier(data);
        }

        public static float GetRawMaxHealth(CharacterData data)
        {
            if (data == null) return 0f;
            return data.maxHealth / GetActiveHealthMultiplier(data);
        }

        public static float ToCurrentDelta(CharacterData data, float rawDelta)
        {
            return rawDelta * GetActiveHealthMultiplier(data);
        }

        /// <summary>
        /// Example: two active effects with multipliers 2 and 1.5 give 3, so a maxHealth of 300 is
        /// 100 raw. Inactive effects and invalid multipliers leave the product unchanged.
        /// </summary>
        public static float GetActiveHealthMultiplier(CharacterData data)
        {
            if (data == null) return 1f;

            float multiplier = 1f;

            foreach (StatsAfterDealingDamage effect in GetRelatedComponents<StatsAfterDealingDamage>(data))
            {
                if (IsActive(effect, StatsAfterDealingDamageIsOn))
                    multiplier *= SafeMultiplier(effect.hpMultiplier);
            }

            foreach (StatsWhenFullHP effect in GetRelatedComponents<StatsWhenFullHP>(data))
            {
                if (IsActive(effect, StatsWhenFullHPIsOn))
                    multiplier *= SafeMultiplier(effect.healthMultiplier);
            }

            foreach (AbyssalCountdown effect in GetRelatedComponents<AbyssalCountdown>(data))
            {
                if (IsActive(effect, AbyssalCountdownIsOn))
                    multiplier *= SafeMultiplier(effect.hpMultiplier);
            }

            return Mathf.Max(MIN_MULTIPLIER, multiplier);
        }

        /// <summary>
        /// Calls the non-public instance method by reflection after maxHealth changes.
        /// </summary>
        public static void ConfigureMassAndSize(CharacterData data)
        {
            if (data?.stats == null) return;

            typeof(CharacterStatModifiers).InvokeMember(
                "ConfigureMassAndSize",
                BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                null,
                data.stats,
                new object[0]
            );
        }

        /// <summary>
        /// Searches the whole player hierarchy, including inactive children, because of the true
        /// argument.
        /// </summary>
        private static IEnumerable<T> GetRelatedComponents<T>(CharacterData data) where T : Component
        {
            GameObject root = data.player != null ? data.player.gameObject : data.gameObject;
            if (root == null) yield break;

            T[] components = root.GetComponentsInChildren<T>(true);
            foreach (T component in components)
            {
                if (component != null) yield return component;
            }
        }

        /// <summary>
        /// Counts as active only when the field holds a boolean true.
        /// </summary>
        private static bool IsActive(object effect, FieldInfo isActiveField)
        {
            if (effect == null || isActiveField == null) return false;
            object value = isActiveField.GetValue(effect);
            return value is bool active && active;
        }

        /// <summary>
        /// NaN, infinite and near-zero values are treated as 1, so they neither zero the product
        /// nor blow it up.
        /// </summary>
        private static float SafeMultiplier(float multiplier)
        {
            if (float.IsNaN(multiplier) || float.IsInfinity(multiplier) || multiplier <= MIN_MULTIPLIER) return 1f;
            return multiplier;
        }
    }
}
