/*
 * On a default block, picks the nearest living enemy on another team within 25 units. After a 2 s
 * warning, it pulls that enemy to the blocker's position. OnBlock claims a 5 s cooldown in static
 * per-player tables, sends RPCA_ShowWarningEffects to draw pulses on both players, then starts
 * DelayedTeleport. DelayedTeleport rechecks both players after the delay and sends
 * RPCA_TeleportToOwner, where only the client controlling the target (or any client offline) moves
 * it, while each receiving client draws the ghost, path and ring effects. With no enemy in range,
 * the owner's client shows a faint ring of the teleport radius instead. Revive, point start and
 * point end reset the cooldown and destroy tracked effects. Cleanup undoes every subscription made
 * in Initialize.
 */
using BepInEx.Logging;
using CooldownUILib;
using ModdingUtils.MonoBehaviours;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using DalbeVel.Effects;

namespace DalbeVel.MonoBehaviors
{
    public class ComeToMeMono : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by all instances; CleanupEffects from any player destroys
        /// runners started for every player.
        /// </summary>
        private static readonly List<GameObject> _activeRunners = new List<GameObject>();

        //  Хранит время истечения кулдауна для каждого владельца.
        private static readonly Dictionary<int, float> _ownerCooldownUntil = new Dictionary<int, float>();

        //  Владельцы с активной телепортацией.
        private static readonly HashSet<int> _ownersCasting = new HashSet<int>();

        private Player player;
        private Block block;
        private CharacterData data;

        /// <summary>
        /// Per-instance cooldown counted down in Update only while alive. It gates OnBlock together
        /// with the static tables and drives the cooldown UI.
        /// </summary>
        private float cooldownRemaining = 0f;
        private bool isReady = true;
        /// <summary>
        /// Holds the target's ID while a cast is pending and returns to -1 when the cast finishes
        /// or is cancelled.
        /// </summary>
        private int activeTargetPlayerID = -1;
        private Action<BlockTrigger.BlockTriggerType> blockAction;
        /// <summary>
        /// Edge detector so the death cleanup runs once per death rather than every dead frame.
        /// </summary>
        private bool wasDeadLastFrame = false;

        /// <summary>
        /// The cooldown counts from the trigger and includes the 2 s delay. After a teleport, about
        /// 3 s remain before the next cast.
        /// </summary>
        private const float TELEPORT_COOLDOWN = 5f;
        private const float TELEPORT_DELAY = 2f;
        /// <summary>
        /// Measured as a 2D distance between transform positions. It is also the radius of the
        /// preview ring.
        /// </summary>
        private const float TELEPORT_RANGE = 25f;
        private const float RANGE_PREVIEW_DURATION = 3f;

        /// <summary>
        /// Created only on the owning client, so every UI call goes through a null check or
        /// null-conditional.
        /// </summary>
        private CooldownUI cooldownUI;

        // Хранит время последнего применения RPC телепортации для каждого владельца (защита от дублей)
        private static readonly Dictionary<int, float> _lastTeleportByOwner = new Dictionary<int, float>();

        /// <summary>
        /// Call once after adding the component; player.data and its view must exist because they
        /// are read immediately.
        /// </summary>
        public void Initialize(Player player, Block block)
        {
            this.player = player;
            this.block = block;
            this.data = player.data;

            // The delegate is kept in a field so that Cleanup can remove the same instance from
            // BlockAction.
            blockAction = OnBlock;
            block.BlockAction += blockAction;

            if (data.view.IsMine)
            {
                cooldownUI = CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("C", new Color(0.77f, 0.36f, 1f));
            }

            GameModeManager.AddHook("PointStart", OnPointStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);

            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            ResetState();
        }

        /// <summary>
        /// Point hooks end at once, so the game mode does not wait on them.
        /// </summary>
        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        /// <summary>
        /// Unlike CancelPendingTeleport, this also stops coroutines. CancelPendingTeleport is
        /// called from inside DelayedTeleport, which ends itself with yield break right afterwards.
        /// </summary>
        private void ResetState()
        {
            StopAllCoroutines();
            CleanupEffects();
            // Drops both the casting mark and the static cooldown, so the owner can cast again
            // straight after a reset.
            ClearOwnerCastState();

            cooldownRemaining = 0f;
            isReady = true;
            activeTargetPlayerID = -1;

            cooldownUI?.Hide();
        }

        private void CancelPendingTeleport()
        {
            CleanupEffects();
            ClearOwnerCastState();

            cooldownRemaining = 0f;
            isReady = true;
            activeTargetPlayerID = -1;

            cooldownUI?.Hide();
        }

        private void ClearOwnerCastState()
        {
            if (player == null) return;
            _ownersCasting.Remove(player.playerID);
            _ownerCooldownUntil.Remove(player.playerID);
        }

        /// <summary>
        /// Null runners are ignored.
        /// </summary>
        public static void TrackRunner(GameObject runner)
        {
            if (runner != null) _activeRunners.Add(runner);
        }

        /// <summary>
        /// Removes effects in three passes: tracked runners, pulse objects parented under any
        /// player by name, and finally every CircleWaveEffect left in the scene, including
        /// untracked ones. Unity's Destroy is deferred to the end of the frame, so destroying
        /// children while iterating a player's transform does not disturb the loop.
        /// </summary>
        public static void CleanupEffects()
        {
            for (int i = _activeRunners.Count - 1; i >= 0; i--)
            {
                if (_activeRunners[i] != null)
                    Destroy(_activeRunners[i]);
            }
            _activeRunners.Clear();

            // Without a PlayerManager, only the tracked runners are removed.
            if (PlayerManager.instance == null) return;

            foreach (Player pr in PlayerManager.instance.players)
            {
                if (pr == null) continue;

                foreach (Transform child in pr.transform)
                {
                    if (child == null) continue;

                    if (child.name == "CircleWavePulse" || child.name == "CircleWavePulseRunner")
                        Destroy(child.gameObject);
                }
            }

            CircleWaveEffect[] leftOvers = FindObjectsOfType<CircleWaveEffect>();
            foreach (var c in leftOvers)
            {
                if (c != null) Destroy(c.gameObject);
            }
        }

        /// <summary>
        /// Also runs from OnDestroy. The null checks let it run safely even if Initialize never
        /// ran.
        /// </summary>
        public void Cleanup()
        {
            if (block != null && blockAction != null)
            {
                block.BlockAction -= blockAction;
            }
            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }
            if (cooldownUI != null)
            {
                Destroy(cooldownUI.gameObject);
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// The cooldown only counts down while alive, so time spent dead does not shorten it.
        /// </summary>
        private void Update()
        {
            if (player == null || data == null) return;

            if (data.dead)
            {
                // Stopping DelayedTeleport here means it never clears _ownersCasting. The owner
                // stays marked as casting until revive or a point boundary calls ResetState.
                if (!wasDeadLastFrame)
                {
                    //  Отменяем корутины что могут попытаться отправить RPC мёртвому игроку.
                    //  НЕ трогаем _ownerCooldownUntil.
                    StopAllCoroutines();
                    CleanupEffects();
                    wasDeadLastFrame = true;
                }

                cooldownUI?.Hide();
            }
            else
            {
                wasDeadLastFrame = false;

                if (!isReady)
                {
                    cooldownRemaining -= Time.deltaTime;
                    if (cooldownRemaining <= 0f)
                    {
                        cooldownRemaining = 0f;
                        isReady = true;
                    }
                }

                if (data.view.IsMine)
                {
                    UpdateUI();
                }
            }
        }

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            // Right after a trigger this shows 5 of 5 seconds and then counts down to zero, at
            // which point the icon hides.
            if (!isReady && cooldownRemaining > 0f)
            {
                cooldownUI.ShowCooldown(cooldownRemaining, TELEPORT_COOLDOWN);
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        /// <summary>
        /// Gates, in order: only Default block triggers, the local ready flag, the owner being
        /// alive, the owning client (or offline), and the static busy check. After that the target
        /// is chosen.
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (trigger != BlockTrigger.BlockTriggerType.Default) return;
            if (!isReady) return;

            if (!IsActiveCombatPlayer(player)) return;
            // Other clients return here, so only the owner's client picks the target and sends the
            // RPCs.
            if (!data.view.IsMine && !PhotonNetwork.OfflineMode) return;

            //  Главная защита от спама: время кулдауна хранится СТАТИЧЕСКИ.
            if (IsOwnerBusy(player.playerID)) return;

            Player target = FindClosestEnemy();

            // Without a valid target, no cooldown is spent; the owner only sees the range ring.
            if (!IsActiveCombatPlayer(target))
            {
                ShowRangePreviewForOwner();
                return;
            }

            //  Фиксируем кулдаун СТАТИЧЕСКИ в первую очередь —
            //  до любой корутины смерти/RPC чтобы никакой дубль не прошёл.
            isReady = false;
            cooldownRemaining = TELEPORT_COOLDOWN;
            activeTargetPlayerID = target.playerID;
            _ownersCasting.Add(player.playerID);
            _ownerCooldownUntil[player.playerID] = Time.time + TELEPORT_COOLDOWN;

            // Offline there is no network, so the handler is called directly.
            if (PhotonNetwork.OfflineMode)
            {
                RPCA_ShowWarningEffects(player.playerID, target.playerID);
            }
            else
            {
                NetworkingManager.RPC(typeof(ComeToMeMono), nameof(RPCA_ShowWarningEffects), player.playerID, target.playerID);
            }

            // Runs on this component, so StopAllCoroutines on death or reset aborts a pending
            // teleport.
            StartCoroutine(DelayedTeleport(target.playerID));
        }

        /// <summary>
        /// Example: a trigger at Time.time 10 stores an end time of 15. Until DelayedTeleport
        /// clears the casting mark near 12, the owner is busy. A block at 14 is still refused. At
        /// 15.1 the entry is removed and false is returned.
        /// </summary>
        private static bool IsOwnerBusy(int playerID)
        {
            if (_ownersCasting.Contains(playerID)) return true;

            if (_ownerCooldownUntil.TryGetValue(playerID, out float end))
            {
                if (Time.time < end) return true;
                _ownerCooldownUntil.Remove(playerID);
            }
            return false;
        }

        /// <summary>
        /// Runs on each receiving client with player IDs rather than references, and silently drops
        /// the call if either player is no longer active. Target rings shrink from 2 × target scale
        /// to 0.2 while owner rings grow from 0.2 to 2 × owner scale. The three pulses start ≈0.667
        /// s apart across the 2 s delay.
        /// </summary>
        [UnboundRPC]
        public static void RPCA_ShowWarningEffects(int ownerPlayerID, int targetPlayerID)
        {
            Player owner = GetPlayerWithID(ownerPlayerID);
            Player target = GetPlayerWithID(targetPlayerID);

            if (!IsActiveCombatPlayer(owner)) return;
            if (!IsActiveCombatPlayer(target)) return;

            //  Pulsing logic: Wait 2s before sending RPC (handled in DelayedTeleport)
            //  and use 3 pulses of 0.5s each during the 2s wait.
            //  Target: waves contract toward the target.
            float targetScale = target.transform.localScale.x;
            float ownerScale = owner.transform.localScale.x;
            GameObject targetPulses;
            GameObject ownerPulses;
            targetPulses = CircleWaveEffect.CreatePulsingEffect(target.transform, default(Vector3), TELEPORT_DELAY, 3, 0.5f, 2f * targetScale, 0.2f, Color.white, 0.2f);
            TrackRunner(targetPulses);

            //  Owner: waves expand from the owner.
            ownerPulses = CircleWaveEffect.CreatePulsingEffect(owner.transform, default(Vector3), TELEPORT_DELAY, 3, 0.5f, 0.2f, 2f * ownerScale, Color.white, 0.2f);
            TrackRunner(ownerPulses);
        }

        /// <summary>
        /// Only on the owning client, or offline. It is one 3 s pulse whose start and end radius
        /// are both 25, so the size stays fixed and only the alpha fades. The 0.04 width keeps it
        /// thin.
        /// </summary>
        private void ShowRangePreviewForOwner()
        {
            if (!PhotonNetwork.OfflineMode && (data == null || data.view == null || !data.view.IsMine)) return;

            GameObject effect = CircleWaveEffect.CreatePulsingEffect(
                player.transform,
                default(Vector3),
                RANGE_PREVIEW_DURATION,
                1,
                RANGE_PREVIEW_DURATION,
                TELEPORT_RANGE,
                TELEPORT_RANGE,
                new Color(0.77f, 0.36f, 1f, 0.75f),
                0.04f);
            TrackRunner(effect);
        }

        /// <summary>
        /// Checks both players before and after the wait. The owner's position is read after the
        /// wait, so the target lands where the owner stands 2 s later, not where it stood at the
        /// trigger.
        /// </summary>
        private IEnumerator DelayedTeleport(int targetPlayerID)
        {
            //  Если между триггером и выполнением что-то пошло не так —
            //  снимаем блокировку и останавливаем.
            if (!IsActiveCombatPlayer(player))
            {
                CancelPendingTeleport();
                yield break;
            }

            Player target = GetPlayerWithID(targetPlayerID);
            if (!IsActiveCombatPlayer(target))
            {
                CancelPendingTeleport();
                yield break;
            }

            //  2 секунды ожидания, пока идут предупреждающие пульсы.
            //  RPC телепорта отправляется ПОСЛЕ этой паузы.
            //  Warning RPC отправляется от владельца сразу после триггера.
            yield return new WaitForSeconds(TELEPORT_DELAY);

            if (!IsActiveCombatPlayer(player))
            {
                CancelPendingTeleport();
                yield break;
            }

            target = GetPlayerWithID(targetPlayerID);
            if (!IsActiveCombatPlayer(target))
            {
                //  Цель умерла — отменяем.
                CancelPendingTeleport();
                yield break;
            }

            // Only x and y are sent; z is dropped.
            Vector3 ownerPos = player.transform.position;

            if (PhotonNetwork.OfflineMode)
            {
                //  В оффлайне вызываем напрямую.
                RPCA_TeleportToOwner(player.playerID, targetPlayerID, ownerPos.x, ownerPos.y);
            }
            else
            {
                //  Онлайн: владелец уже проверил цель. Реципиент получает RPC и
                //  проверяет свою позицию внутри RPCA_TeleportToOwner.
                NetworkingManager.RPC(typeof(ComeToMeMono), nameof(RPCA_TeleportToOwner),
                    player.playerID, targetPlayerID, ownerPos.x, ownerPos.y);
            }

            //  Снимаем блокировку после запуска.
            _ownersCasting.Remove(player.playerID);
            // The static cooldown entry is left in place, so IsOwnerBusy still refuses casts until
            // 5 s after the trigger.
            activeTargetPlayerID = -1;
        }

        /// <summary>
        /// Skips self, inactive players, teammates and anyone beyond 25 units. Ties keep the first
        /// player found because the comparison is strict. Example: enemies at 10 and 30 units give
        /// the one at 10; an enemy only at 30 gives null.
        /// </summary>
        private Player FindClosestEnemy()
        {
            Player closest = null;
            float closestDistance = float.MaxValue;

            foreach (Player potentialTarget in PlayerManager.instance.players)
            {
                if (potentialTarget == player || !IsActiveCombatPlayer(potentialTarget)) continue;

                if (potentialTarget.teamID == player.teamID)
                {
                    continue;
                }

                float dist = Vector2.Distance(player.transform.position, potentialTarget.transform.position);
                if (dist > TELEPORT_RANGE)
                {
                    continue;
                }

                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closest = potentialTarget;
                }
            }

            return closest;
        }

        /// <summary>
        /// Linear search over all players; returns null when no ID matches. It reads
        /// PlayerManager.instance without a check.
        /// </summary>
        private static Player GetPlayerWithID(int playerID)
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.playerID == playerID) return p;
            }
            return null;
        }

        /// <summary>
        /// A player counts only when present, active in the hierarchy, playing, not dead and not
        /// respawning.
        /// </summary>
        private static bool IsActiveCombatPlayer(Player target)
        {
            if (target == null || target.data == null) return false;
            if (!target.gameObject.activeInHierarchy) return false;
            if (!target.data.isPlaying || target.data.dead) return false;

            HealthHandler health = target.data.healthHandler;
            if (health == null || health.isRespawning) return false;

            return true;
        }

        /// <summary>
        /// The 0.25 s filter is keyed by owner. The time is recorded before the target check, so
        /// even a rejected call blocks another within 0.25 s.
        /// </summary>
        [UnboundRPC]
        public static void RPCA_TeleportToOwner(int ownerPlayerID, int targetPlayerID, float ownerX, float ownerY)
        {
            //  Защита от дублированных RPC телепортации.
            if (_lastTeleportByOwner.TryGetValue(ownerPlayerID, out float lastTime)
                && Time.time - lastTime < 0.25f)
            {
                return;
            }
            _lastTeleportByOwner[ownerPlayerID] = Time.time;

            Player target = GetPlayerWithID(targetPlayerID);

            if (!IsActiveCombatPlayer(target)) return;

            Vector2 ownerPosition = new Vector2(ownerX, ownerY);
            Vector3 startPos = target.transform.position;

            // Offline every target is local; online only the client whose view is mine moves the
            // target. Other clients just draw the effects.
            bool isLocalTarget = PhotonNetwork.OfflineMode;
            if (!isLocalTarget && target.data?.view != null)
                isLocalTarget = target.data.view.IsMine;

            if (isLocalTarget)
            {
                // On the controlling client, the target's PlayerCollision gets
                // IgnoreWallForFrames(2). Its velocity field is zeroed through SetFieldValue
                // before the position is overwritten.
                PlayerCollision collision = target.GetComponent<PlayerCollision>();
                if (collision != null)
                {
                    collision.IgnoreWallForFrames(2);
                }

                PlayerVelocity vel = target.data.playerVel;
                if (vel != null)
                {
                    vel.SetFieldValue("velocity", Vector2.zero);
                }
                // Assigning a Vector2 to the position sets z to 0.
                target.transform.position = ownerPosition;
            }

            // startPos was captured before the move, so the ghost and the path begin where the
            // target stood.
            float targetScale = target.transform.localScale.x;
            TeleportPlayerGhostEffect.Create(target, startPos);

            Color teleportPurple = new Color(0.77f, 0.36f, 1f, 1f);
            TeleportPathEffect.Create(startPos, ownerPosition, teleportPurple, targetScale, 0.45f, target);

            // The ring shrinks from 2 × target scale to 0 over 0.6 s. It is not parented and stays
            // at the owner's old position, using the target only for the death check.
            TrackRunner(CircleWaveEffect.CreateEffect(
                ownerPosition,
                0.6f,
                2f * targetScale,
                0f,
                teleportPurple,
                target.transform));
        }
    }
}
