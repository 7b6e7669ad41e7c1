/*
 * Lets a player undo recent damage by blocking. Update records a health sample every 0.1 s into a
 * list trimmed to the last 4 s, and counts down the cooldown. On a default block by the owning
 * client, OnBlock picks the sample nearest to 3 s ago, or the oldest if history is shorter. If
 * that sample is above current health, it calls RPC_RestoreHealth through NetworkingManager, and
 * each receiving client caps the value at max health, plays a heal effect and clears its history.
 * Revive and the PointStart hook reset history and cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalbeVel.Cards;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using UnboundLib.GameModes;
using CooldownUILib;

namespace DalbeVel.Effects
{
    public class RollbackMono : MonoBehaviour
    {
        private const float ROLLBACK_TIME = 3f;
        private const float BASE_COOLDOWN = 25f;
        private const float COOLDOWN_REDUCTION_PER_STACK = 3f;
        private const float RECORD_INTERVAL = 0.1f;
        private const float HISTORY_DURATION = 4f;

        public int stackCount = 1;
        private Player player;
        private Block block;
        private CharacterData data;

        /// <summary>
        /// Kept in a field so OnDestroy unsubscribes the same delegate instance.
        /// </summary>
        private System.Action<BlockTrigger.BlockTriggerType> blockAction;

        private float cooldownRemaining = 0f;
        private bool isReady = true;

        /// <summary>
        /// The oldest snapshot is at the front and the newest at the back, because samples are
        /// appended in time order. CleanOldHistory depends on this order.
        /// </summary>
        private LinkedList<HealthSnapshot> healthHistory = new LinkedList<HealthSnapshot>();
        private float lastRecordTime = 0f;
        
        private CooldownUI cooldownUI;

        private void Start()
        {
            player = GetComponent<Player>();
            block = GetComponent<Block>();
            data = GetComponent<CharacterData>();

            blockAction = new System.Action<BlockTrigger.BlockTriggerType>(OnBlock);
            block.BlockAction += blockAction;

            if (data.view.IsMine)
            {
                cooldownUI = CooldownUI.Create(this.transform, 1f);
                cooldownUI.SetIcon("+", new Color(1f, 0.4f, 0.4f));
            }

            GameModeManager.AddHook("PointStart", OnPointStart);

            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            ResetState();
        }

        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private void Update()
        {
            if (player == null || data == null) return;
            if (data.dead)
            {
                cooldownUI?.Hide();
                return;
            }

            // Recording follows Time.time, so at most one snapshot is added per frame, even after
            // a long frame.
            if (Time.time - lastRecordTime >= RECORD_INTERVAL)
            {
                RecordHealthSnapshot();
                lastRecordTime = Time.time;
            }

            CleanOldHistory();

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

        private void ResetState()
        {
            healthHistory?.Clear();
            cooldownRemaining = 0f;
            isReady = true;
            // Setting lastRecordTime to 0 makes the next Update record a sample immediately.
            lastRecordTime = 0f;
            cooldownUI?.Hide();
        }

        private void RecordHealthSnapshot()
        {
            if (data == null || healthHistory == null) return;

            healthHistory.AddLast(new HealthSnapshot
            {
                health = data.health,
                time = Time.time
            });
        }

        private void CleanOldHistory()
        {
            if (healthHistory == null) return;

            float cutoffTime = Time.time - HISTORY_DURATION;
            
            while (healthHistory.Count > 0 && healthHistory.First.Value.time < cutoffTime)
            {
                healthHistory.RemoveFirst();
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            if (data == null || data.dead) return;
            if (!isReady) return;
            // Only the owner's client starts a rollback; other clients apply it when the RPC
            // arrives.
            if (!data.view.IsMine) return;
            if (triggerType != BlockTrigger.BlockTriggerType.Default) return;
            if (healthHistory == null || healthHistory.Count == 0) return;

            float targetTime = Time.time - ROLLBACK_TIME;
            var earliestTime = healthHistory.First.Value.time;
            // Example: at 12 s with history starting at 10.5 s, the target of 9 s is older than
            // any sample, so 10.5 s is searched instead.
            float searchTime = Mathf.Max(targetTime, earliestTime);

            float? bestHealth = FindHealthAtTime(searchTime);
            if (!bestHealth.HasValue) return;
            // No rollback happens, and no cooldown starts, when the past health is not higher than
            // current health.
            if (bestHealth.Value <= data.health) return;

            NetworkingManager.RPC(typeof(RollbackMono), nameof(RPC_RestoreHealth),
                new object[] { player.playerID, bestHealth.Value });

            // The cooldown starts on the sender as soon as the RPC is sent.
            isReady = false;
            cooldownRemaining = GetCooldown();
        }

        [UnboundRPC]
        public static void RPC_RestoreHealth(int playerID, float health)
        {
            // Each client finds the player by ID and does nothing if the player or its
            // RollbackMono is missing, or the player is dead.
            var targetPlayer = PlayerManager.instance.players.FirstOrDefault(x => x.playerID == playerID);
            if (targetPlayer != null)
            {
                var rbMono = targetPlayer.GetComponent<RollbackMono>();
                if (rbMono != null && targetPlayer.data != null && !targetPlayer.data.dead)
                {
                    rbMono.RestoreHealthLocal(health);
                }
            }
        }

        private void RestoreHealthLocal(float health)
        {
            if (data == null || data.dead) return;

            float maxHealth = data.maxHealth;
            // The restored value is capped at current max health, which may have changed since the
            // sample was taken.
            data.health = Mathf.Min(health, maxHealth);

            SpawnHealEffect();
            // Clearing history means a later rollback can only use samples taken after this
            // restore.
            healthHistory?.Clear();
        }

        private float? FindHealthAtTime(float targetTime)
        {
            if (healthHistory == null || healthHistory.Count == 0) return null;

            HealthSnapshot? closestSnapshot = null;
            float closestTimeDiff = float.MaxValue;

            // Linear scan over the list. On equal distances the earlier sample wins, because the
            // comparison is strictly less-than.
            foreach (var snapshot in healthHistory)
            {
                float timeDiff = Mathf.Abs(snapshot.time - targetTime);
                if (timeDiff < closestTimeDiff)
                {
                    closestTimeDiff = timeDiff;
                    closestSnapshot = snapshot;
                }
            }

            return closestSnapshot?.health;
        }

        /// <summary>
        /// 25 s at one stack, 3 s less for each extra stack, with a floor of 10. Two stacks give 22
        /// s, six give 10 s, and a stackCount of 0 gives 28 s.
        /// </summary>
        private float GetCooldown() => Mathf.Max(BASE_COOLDOWN - (stackCount - 1) * COOLDOWN_REDUCTION_PER_STACK, 10f);

        public void AddStack() => stackCount++;

        /// <summary>
        /// Never goes below zero.
        /// </summary>
        public void RemoveStack() => stackCount = Mathf.Max(0, stackCount - 1);

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            if (!isReady && cooldownRemaining > 0f)
            {
                cooldownUI.ShowCooldown(cooldownRemaining, GetCooldown());
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        /// <summary>
        /// Creates a new object at the player's position and hands the player's transform to
        /// HealEffectRunner.
        /// </summary>
        private void SpawnHealEffect()
        {
            GameObject healEffect = new GameObject("HealEffect");
            healEffect.transform.position = transform.position;
            
            var runner = healEffect.AddComponent<HealEffectRunner>();
            runner.Run(transform);
        }

        /// <summary>
        /// Removes every subscription made in Start and destroys the cooldown UI if this client
        /// created one.
        /// </summary>
        private void OnDestroy()
        {
            if (block != null && blockAction != null)
            {
                block.BlockAction -= blockAction;
            }
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }
            GameModeManager.RemoveHook("PointStart", OnPointStart);
            if (cooldownUI != null)
                Destroy(cooldownUI.gameObject);
        }

        private struct HealthSnapshot
        {
            public float health;
            public float time;
        }
    }
}
