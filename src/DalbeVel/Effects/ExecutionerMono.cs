/*
 * Decides by chance whether an attack executes its target, and shows an execute text popup when a
 * registered target dies soon enough. Each instance holds a stack count that sets its chance. A
 * static table shared by all instances maps a target's ID to the attacker and position given to
 * RegisterPendingExecution. OnPlayerDied consumes that entry and shows the text only if the death
 * came within 0.5 s of registration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Effects
{
    /// <summary>
    /// MonoBehaviour для Executioner эффекта
    /// </summary>
    public class ExecutionerMono : MonoBehaviour
    {
        private const float BASE_EXECUTE_CHANCE = 0.02f;  // 2% на первую эссенцию
        private const float EXECUTE_CHANCE_PER_STACK = 0.02f; // +2% за каждый дополнительный стак
        private const float MAX_EXECUTE_CHANCE = 0.5f; // Максимум 50%
        /// <summary>
        /// Seconds a registered execution counts for OnPlayerDied; entries older than twice this (1
        /// s) are purged on the next registration.
        /// </summary>
        private const float PENDING_EXECUTION_TIMEOUT = 0.5f;

        // Хранение ожидающих эксекуций: targetPlayerID -> (attackerPlayerID, position, timestamp)
        private static Dictionary<int, PendingExecution> pendingExecutions = new Dictionary<int, PendingExecution>();

        // Стак для ExecutionerMono
        public int stackCount = 1;
        /// <summary>
        /// Cached in Start; null before Start runs or when no Player component is on this object.
        /// </summary>
        private Player player = null;

        public void AddStack()
        {
            stackCount++;
        }

        public void RemoveStack()
        {
            stackCount--;
        }

        private void Start()
        {
            player = GetComponent<Player>();
        }

        public float GetExecuteChance()
        {
            // Works out to 0.02 × stackCount: 1 stack gives 2%, 3 give 6%, and 25 or more hit the
            // 50% cap. RemoveStack has no floor, so 0 stacks give 0 and fewer give a negative
            // chance.
            float chance = BASE_EXECUTE_CHANCE + ((stackCount - 1) * EXECUTE_CHANCE_PER_STACK);
            return Mathf.Min(chance, MAX_EXECUTE_CHANCE);
        }

        public bool TryExecute()
        {
            float randomValue = UnityEngine.Random.value;
            float chance = GetExecuteChance();
            // The comparison is strict, so a chance of 0 or less never succeeds, even when
            // Random.value returns 0.
            return randomValue < chance;
        }
        // Регистрирует потенциальную эксекуцию
        public static void RegisterPendingExecution(int targetPlayerID, int attackerPlayerID, Vector3 position)
        {
            CleanupOldPendingExecutions();
            // One entry per target, so a newer registration for the same target replaces the older
            // one.
            pendingExecutions[targetPlayerID] = new PendingExecution
            {
                attackerPlayerID = attackerPlayerID,
                position = position,
                timestamp = Time.time
            };
        }

        public static void OnPlayerDied(int deadPlayerID)
        {
            if (!pendingExecutions.TryGetValue(deadPlayerID, out PendingExecution pending))
            {
                return;
            }

            // The entry is removed whether or not it is still fresh, so each registration can
            // produce at most one popup.
            if (Time.time - pending.timestamp > PENDING_EXECUTION_TIMEOUT)
            {
                pendingExecutions.Remove(deadPlayerID);
                return;
            }

            pendingExecutions.Remove(deadPlayerID);
            ShowExecuteTextStatic(pending.attackerPlayerID, pending.position);
        }

        // Публичный статический метод для показа текста
        public static void ShowExecuteTextStatic(int attackerPlayerID, Vector3 position)
        {
            // The text is placed 0.5 above the position with a random horizontal shift between
            // -0.3 and 0.3.
            Vector3 textPos = position + new Vector3(
                UnityEngine.Random.Range(-0.3f, 0.3f),
                0.5f,
                0f
            );

            TextEffectPool<ExecuteTextEffect>.Show(textPos);
        }

        public void ShowExecuteText(Vector3 position)
        {
            // Passes -1 as the attacker ID when no Player is cached.
            ShowExecuteTextStatic(player?.playerID ?? -1, position);
        }

        private static void CleanupOldPendingExecutions()
        {
            List<int> toRemove = new List<int>();
            foreach (KeyValuePair<int, PendingExecution> kvp in pendingExecutions)
            {
                if (Time.time - kvp.Value.timestamp > PENDING_EXECUTION_TIMEOUT * 2)
                {
                    toRemove.Add(kvp.Key);
                }
            }
            foreach (int key in toRemove)
            {
                pendingExecutions.Remove(key);
            }
        }

        public static void ClearPendingExecutions()
        {
            // Empties the shared table for all instances at once.
            pendingExecutions.Clear();
        }

        private void OnDestroy()
        {
        }

        // Структура для хранения ожидающих эксекуций
        public struct PendingExecution
        {
            public int attackerPlayerID;
            public Vector3 position;
            public float timestamp;
        }
    }
}
