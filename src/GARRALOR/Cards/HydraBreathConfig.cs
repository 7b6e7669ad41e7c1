/*
 * Holds Hydra Breath's constants and a per owner-target poison cooldown table, keyed by both IDs
 * packed into one long and compared against Time.time; ResetCooldowns clears every pair at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Hydra Breath: настройки и кулдауны яда (на пару владелец → цель).
    /// </summary>
    public static class HydraBreathConfig
    {
        public const string CardTitle = "Hydra Breath";
        public const float BASE_BULLET_DAMAGE = 55f;
        public const float POISON_DAMAGE_RATIO = 0.5f;
        public const float POISON_COOLDOWN = 2f;
        public const float TEXT_HEIGHT_OFFSET = 1.2f;

        private static readonly Dictionary<long, float> nextPoisonTime = new Dictionary<long, float>();

        public static float GetPoisonDamage(Player owner)
        {
            if (owner == null || owner.data == null || owner.data.weaponHandler == null || owner.data.weaponHandler.gun == null)
                return 0f;

            // Scales with the gun's damage multiplier: gun.damage 1 gives 1 × 55 × 0.5 = 27.5, and
            // gun.damage 2 gives 55.
            return owner.data.weaponHandler.gun.damage * BASE_BULLET_DAMAGE * POISON_DAMAGE_RATIO;
        }

        public static bool IsReady(int ownerPlayerID, int targetPlayerID)
        {
            float readyTime;
            // A pair that has never been poisoned is ready at once.
            if (!nextPoisonTime.TryGetValue(GetKey(ownerPlayerID, targetPlayerID), out readyTime))
                return true;

            return Time.time >= readyTime;
        }

        public static void StartCooldown(int ownerPlayerID, int targetPlayerID)
        {
            // Overwrites any earlier entry, so the window always counts from the latest poison.
            nextPoisonTime[GetKey(ownerPlayerID, targetPlayerID)] = Time.time + POISON_COOLDOWN;
        }

        public static void ResetCooldowns()
        {
            nextPoisonTime.Clear();
        }

        private static long GetKey(int ownerPlayerID, int targetPlayerID)
        {
            // Owner goes in the high 32 bits and target in the low 32 bits; the uint cast keeps a
            // negative target from sign-extending over the owner bits. Owner 1 with target 2 gives
            // 4294967298.
            return ((long)ownerPlayerID << 32) | (uint)targetPlayerID;
        }
    }
}
