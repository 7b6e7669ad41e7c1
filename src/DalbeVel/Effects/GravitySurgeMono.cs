/*
 * Turns a default block into a half-second gravity pull toward the blocker, followed by a 15 s
 * cooldown. Only the owning client, or an offline game, reacts to the block and runs the timers.
 * It broadcasts RPCA_ActivateSurge and RPCA_DeactivateSurge by player ID, so every client sets
 * isActive, spawns the expanding ring and later clears it. While isActive, each client's
 * FixedUpdate adds velocity toward the blocker to every other valid player, through reflection on
 * PlayerVelocity's fields. The cooldown badge exists only on the owning client.
 */
using System;
using Photon.Pun;
using System.Reflection;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.GameModes;
using UnityEngine;
using CooldownUILib;

namespace DalbeVel.Effects
{
    public class GravitySurgeMono : MonoBehaviour
    {
        private Player player;
        private Block block;
        private PhotonView view;
        /// <summary>
        /// Reflection handles for PlayerVelocity's velocity and simulated fields, looked up once in
        /// Start; if either is null, the pull or the simulated check is skipped.
        /// </summary>
        private FieldInfo velocityField;
        private FieldInfo simulatedField;

        // Статический материал для визуала — партиклы Unity create-нового material'а
        // на каждой Instantiate могут есть batcher. Кеш один на всех.
        private static Material sharedVisualMaterial;

        /// <summary>
        /// Cooldown and duration are in seconds. The cooldown starts counting at activation, so the
        /// next surge is available 15 s after the block, not 15 s after the pull ends.
        /// </summary>
        private const float COOLDOWN = 15f;
        private const float DURATION = 0.5f;
        private const float FORCE_MULTIPLIER = 10f;
        private const float BASE_PULL_FORCE = 125f; // 12.5 * 10
        private const float MAX_DISTANCE = 30f;
        /// <summary>
        /// Targets nearer than 2 or farther than 30 units from the blocker are not pulled; 30 also
        /// matches the end radius of the expanding ring.
        /// </summary>
        private const float MIN_DISTANCE = 2f;

        // Состояние
        private float cooldownTimer = 0f;
        private float activeTimer = 0f;
        private bool isActive = false;
        private bool isReady = true;
        CooldownUI cooldownUI;

        private void Start()
        {
            player = GetComponent<Player>();

            if (player == null)
            {
                Destroy(this);
                return;
            }

            block = player.data.block;
            view = player.data.view;

            if (block != null)
            {
                block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Combine(
                    block.BlockAction,
                    new Action<BlockTrigger.BlockTriggerType>(OnBlock)
                );
            }

            velocityField = typeof(PlayerVelocity).GetField("velocity",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            simulatedField = typeof(PlayerVelocity).GetField("simulated",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            // Only the owning client, or an offline game, gets the cooldown badge; other clients
            // keep cooldownUI null, and UpdateUI returns at once.
            if (view.IsMine || PhotonNetwork.OfflineMode)
            {
                cooldownUI = CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("◉", new Color(0.6f, 0.3f, 0.8f));
                cooldownUI.SetColors(new Color(0.6f, 0.3f, 0.8f), new Color(0.8f, 0.3f, 0.3f), new Color(0.3f, 0.6f, 1f));
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Only ordinary blocks trigger a surge; other trigger types are ignored.
            if (triggerType != BlockTrigger.BlockTriggerType.Default)
                return;

            if (!isReady)
                return;

            if (player.data.dead || !player.data.isPlaying)
                return;

            // Non-owners return here, so a remote player's block is acted on only by its owner,
            // whose RPC then reaches everyone.
            if (view != null && !view.IsMine && !PhotonNetwork.OfflineMode)
                return;

            ActivateSurge();
        }

        private void ActivateSurge()
        {
            isActive = true;
            // Cooldown state is set only on the activating client; the RPC handler sets just
            // isActive and activeTimer on the others.
            isReady = false;
            activeTimer = DURATION;
            cooldownTimer = COOLDOWN;

            if (PhotonNetwork.OfflineMode)
            {
                // Offline, the handler is called directly instead of going through the network.
                RPCA_ActivateSurge(player.playerID);
            }
            else
            {
                NetworkingManager.RPC(typeof(GravitySurgeMono), nameof(RPCA_ActivateSurge),
                    player.playerID);
            }
        }

        // =================================================================
        // RPC — ВИЗУАЛ ГРАНИЦЫ (вызываем отдельно, чтобы видно всем)
        // =================================================================

        [UnboundRPC]
        public static void RPCA_ActivateSurge(int playerID)
        {
            // Looks the player up by ID on each client, and an unknown ID does nothing; the ring
            // is spawned even if that player lacks this component.
            Player player = PlayerManager.instance.players.Find(p => p.playerID == playerID);
            if (player == null) return;

            GravitySurgeMono mono = player.GetComponent<GravitySurgeMono>();
            if (mono != null)
            {
                mono.isActive = true;
                mono.activeTimer = DURATION;
            }

            CreateSurgeVisual(player.transform.position);
        }

        private static void CreateSurgeVisual(Vector3 position)
        {
            GameObject visualObj = new GameObject("GravitySurge_Visual");
            visualObj.transform.position = position;

            LineRenderer line = visualObj.AddComponent<LineRenderer>();
            line.positionCount = 32;
            line.loop = true;
            line.useWorldSpace = true;
            line.startWidth = 0.3f;
            line.endWidth = 0.3f;

            // Используем shared-материал (одкомнал на всех) вместо new Material на каждое
            if (sharedVisualMaterial == null)
            {
                sharedVisualMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            line.material = sharedVisualMaterial;

            line.startColor = new Color(0.6f, 0.3f, 0.8f, 0.8f);
            line.endColor = new Color(0.4f, 0.2f, 0.6f, 0.5f);
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 60;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;

            float startRadius = 2f;
            for (int i = 0; i < 32; i++)
            {
                float angle = i / 32f * Mathf.PI * 2;
                // Places 32 points on a world-space circle of radius 2 around the blocker's
                // position, which GravitySurgeVisualExpand then grows to 30.
                Vector3 pos = position + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * startRadius;
                line.SetPosition(i, pos);
            }

            GravitySurgeVisualExpand expand = visualObj.AddComponent<GravitySurgeVisualExpand>();
            expand.duration = DURATION;
        }

        // =================================================================
        // FIXED UPDATE — ПРИМЕНЕНИЕ ГРАВИТАЦИИ
        // =================================================================
        private void FixedUpdate()
        {
            if (player == null) return;

            // A dead or not-playing blocker pulls nobody, even while isActive is still set.
            if (player.data.dead || !player.data.isPlaying)
                return;

            if (isActive)
            {
                // Runs on every client where isActive is set, so each client applies the pull to
                // its local copies of the players.
                ApplyGravityToAllPlayers();
            }
        }

        // =================================================================
        // УПРАВЛЕНИЕ ТАЙМЕРАМИ И КУЛДАУНОМ
        // =================================================================
        private void Update()
        {
            if (player == null) return;

            // Timers advance only on the owner; remote copies depend on the two RPCs to start and
            // stop the pull.
            bool isLocal = PhotonNetwork.OfflineMode || (view != null && view.IsMine);
            if (isLocal)
            {
                if (isActive)
                {
                    activeTimer -= Time.deltaTime;
                    // isActive is cleared only by RPCA_DeactivateSurge, not here; the call is made
                    // from every frame that finds the timer at or below zero while isActive is
                    // still set.
                    if (activeTimer <= 0f)
                    {
                        // Синхронизируем деактивацию чтобы визуальный вызов 
                        // совпал и на всех клиентах
                        if (PhotonNetwork.OfflineMode)
                        {
                            RPCA_DeactivateSurge(player.playerID);
                        }
                        else
                        {
                            NetworkingManager.RPC(typeof(GravitySurgeMono), nameof(RPCA_DeactivateSurge),
                                player.playerID);
                        }
                    }
                }

                if (!isReady)
                {
                    cooldownTimer -= Time.deltaTime;
                    if (cooldownTimer <= 0f)
                    {
                        isReady = true;
                        cooldownTimer = 0f;
                    }
                }
            }

            UpdateUI();
        }

        [UnboundRPC]
        public static void RPCA_DeactivateSurge(int playerID)
        {
            Player player = PlayerManager.instance.players.Find(p => p.playerID == playerID);
            if (player == null) return;
            GravitySurgeMono mono = player.GetComponent<GravitySurgeMono>();
            if (mono != null)
            {
                mono.isActive = false;
                mono.activeTimer = 0f;
            }
        }

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            if (view != null && !view.IsMine && !PhotonNetwork.OfflineMode)
            {
                cooldownUI.Hide();
                return;
            }

            if (player.data.dead || !player.data.isPlaying)
            {
                cooldownUI.Hide();
                return;
            }

            // Badge priority: it is hidden for non-owners and for dead or idle players; otherwise
            // the active countdown takes precedence over the cooldown countdown.
            if (isActive)
            {
                cooldownUI.ShowActive(activeTimer);
            }
            else if (!isReady)
            {
                cooldownUI.ShowCooldown(cooldownTimer, COOLDOWN);
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        // =================================================================
        // ОСНОВНАЯ ЛОГИКА ГРАВИТАЦИИ
        // =================================================================

        private void ApplyGravityToAllPlayers()
        {
            Vector3 myPosition = transform.position;
            // 1250 units of velocity per second toward the blocker. With a 0.02 s fixed step, that
            // adds 25 to each target's velocity per physics step, about 625 over a 0.5 s surge of
            // 25 steps.
            float pullForce = BASE_PULL_FORCE * FORCE_MULTIPLIER; // 1250

            foreach (Player target in PlayerManager.instance.players)
            {
                if (target.playerID == player.playerID)
                    continue;

                if (!IsValidTarget(target))
                    continue;

                PullPlayer(target, myPosition, pullForce);
            }
        }

        private bool IsValidTarget(Player target)
        {
            if (target == null) return false;
            if (target.data == null) return false;
            if (!target.data.isPlaying) return false;
            if (target.data.dead) return false;
            if (target.data.health <= 0f) return false;

            if (target.data.playerVel != null && simulatedField != null)
            {
                // Players whose PlayerVelocity has simulated set to false are skipped.
                bool isSimulated = (bool)simulatedField.GetValue(target.data.playerVel);
                if (!isSimulated) return false;
            }

            return true;
        }

        private void PullPlayer(Player target, Vector3 myPosition, float pullForce)
        {
            // Any player carrying AntiKnockbackMono is not pulled.
            if (target.gameObject.GetComponent<AntiKnockbackMono>() != null) return;

            PlayerVelocity pv = target.data.playerVel;
            if (pv != null && velocityField != null)
            {
                // Direction from the target to the blocker. Its length decides the 2–30 range
                // check, and its normalized form sets the pull direction, so pull strength does
                // not grow with distance.
                Vector3 dir = (myPosition - target.transform.position);
                float dist = dir.magnitude;
                if (dist > MAX_DISTANCE || dist < MIN_DISTANCE) return;

                // Маленький вектор притяжения в сторону ТЕБЯ (не ближайшего, а тебя!)
                Vector2 pull = (Vector2)(dir.normalized * pullForce * Time.fixedDeltaTime);

                // Добавляем этот вектор к текущей скорости цели
                Vector2 currentVel = (Vector2)velocityField.GetValue(pv);
                currentVel += pull;
                // The new velocity is written back through the same reflected field it was read
                // from.
                velocityField.SetValue(pv, currentVel);
            }
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                // A freshly built delegate for the same method and instance compares equal, so
                // Delegate.Remove strips the one added in Start.
                block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Remove(
                    block.BlockAction,
                    new Action<BlockTrigger.BlockTriggerType>(OnBlock)
                );
            }

            if (cooldownUI != null)
            {
                // The badge's GameObject is destroyed so it does not outlive this component.
                Destroy(cooldownUI.gameObject);
            }
        }

        /// <summary>
        /// Public reset of the surge and cooldown state; it does not remove a ring that is already
        /// expanding.
        /// </summary>
        public void ResetState()
        {
            isActive = false;
            isReady = true;
            cooldownTimer = 0f;
            activeTimer = 0f;
        }
    }
}
