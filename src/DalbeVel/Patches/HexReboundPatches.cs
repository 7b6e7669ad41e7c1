/*
 * Hands slows, stuns and silences to HexReboundSourceContext while a responsible source player is
 * known. When the context reports a reflection, the original method is skipped and the effect is
 * not applied. Projectile hits, explosions and, if a type named BatteryMono can be found by name,
 * the Battery's Update each open a source context before they run and close it afterwards. Within
 * that window, prefixes on the slow, stun and silence methods ask the context whether to reflect.
 * The Battery patch also registers enemies in range as potential targets before opening its
 * context.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using DalbeVel.Cards;

namespace DalbeVel.Patches
{
    [HarmonyPatch(typeof(ProjectileHit), nameof(ProjectileHit.RPCA_DoHit))]
    internal class HexReboundProjectileHitPatch
    {
        /// <summary>
        /// Priority.First + 1 ranks above Priority.First, so the context is open before nearly
        /// every other RPCA_DoHit prefix runs, including ExecutionerPatch's.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First + 1)]
        private static void Prefix(ProjectileHit __instance)
        {
            HexReboundSourceContext.Begin(__instance?.ownPlayer);
        }

        /// <summary>
        /// A finalizer runs even if the hit throws, so End stays paired with Begin and the context
        /// does not carry over into later effects.
        /// </summary>
        [HarmonyFinalizer]
        private static void Finalizer()
        {
            HexReboundSourceContext.End();
        }
    }

    [HarmonyPatch(typeof(Explosion), nameof(Explosion.Explode))]
    internal class HexReboundExplosionPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Explosion __instance)
        {
            var spawnedAttack = __instance != null ? __instance.GetComponent<SpawnedAttack>() : null;
            // The explosion's source is the SpawnedAttack's spawner; with no SpawnedAttack, the
            // context is opened with null.
            HexReboundSourceContext.Begin(spawnedAttack != null ? spawnedAttack.spawner : null);
        }

        [HarmonyPostfix]
        private static void Postfix()
        {
            HexReboundSourceContext.End();
        }
    }

    [HarmonyPatch(typeof(CharacterStatModifiers), "RPCA_AddSlow")]
    internal class HexReboundSlowPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(CharacterStatModifiers __instance, float slowToAdd, bool isFastSlow)
        {
            var target = __instance.GetComponent<Player>();
            // A true result from TryReflectSlow makes the prefix return false, so RPCA_AddSlow
            // does not slow this target.
            return !HexReboundSourceContext.TryReflectSlow(target, slowToAdd, isFastSlow);
        }
    }

    [HarmonyPatch(typeof(StunHandler), nameof(StunHandler.AddStun))]
    internal class HexReboundStunPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(StunHandler __instance, float f)
        {
            var target = __instance.GetComponent<Player>();
            return !HexReboundSourceContext.TryReflectStun(target, f);
        }
    }

    [HarmonyPatch(typeof(SilenceHandler), "RPCA_AddSilence")]
    internal class HexReboundSilencePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(SilenceHandler __instance, float f)
        {
            var target = __instance.GetComponent<Player>();
            return !HexReboundSourceContext.TryReflectSilence(target, f);
        }
    }

    [HarmonyPatch]
    internal class HexReboundCRBatteryPatch
    {
        /// <summary>
        /// When the type is absent, Prepare returns false and Harmony skips this patch rather than
        /// failing.
        /// </summary>
        private static bool Prepare()
        {
            return AccessTools.TypeByName("CR.MonoBehaviors.BatteryMono") != null;
        }

        private static MethodBase TargetMethod()
        {
            var type = AccessTools.TypeByName("CR.MonoBehaviors.BatteryMono");
            return AccessTools.Method(type, "Update");
        }

        // Регистрируем врагов в радиусе Battery как возможные цели,
        // затем открываем контекст источника на время Update.
        private static void Prefix(object __instance)
        {
            var component = __instance as Component;
            var source = component != null ? component.GetComponent<Player>() : null;
            RegisterLikelyBatteryTargets(__instance, source);
            HexReboundSourceContext.Begin(source);
        }

        private static void Postfix()
        {
            HexReboundSourceContext.End();
        }

        private static void RegisterLikelyBatteryTargets(object instance, Player source)
        {
            if (source == null || source.data == null) return;

            bool reloading = source.data.weaponHandler?.gun != null
                && source.data.weaponHandler.gun.isReloading;
            bool able = GetField(instance, "able", false);
            float effectCooldown = GetField(instance, "effectCooldown", 0.5f);
            float lastEffect = GetField(instance, "timeOfLastEffect", -10f);
            // Example: a last effect at 10 with a 0.5 cooldown registers nothing before time 10.5.
            if (Time.time < lastEffect + effectCooldown) return;
            // Continues only when reloading and able differ; equal values, including both false,
            // return here.
            if ((reloading == able) || (!reloading && !able)) return;

            float range = GetField(instance, "maxDistance", 8f);
            // Range is measured from the block's position when a block exists, while visibility
            // below is checked from the player's own position.
            Vector2 center = source.data.block != null
                ? (Vector2)source.data.block.transform.position
                : (Vector2)source.transform.position;
            foreach (var target in PlayerManager.instance.players)
            {
                if (target == null || target == source || target.teamID == source.teamID) continue;
                if (Vector2.Distance(center, target.transform.position) >= range) continue;
                if (!PlayerManager.instance.CanSeePlayer(source.transform.position, target).canSee) continue;
                // Each opposing player within range and in sight is registered with source as its
                // potential source.
                HexReboundSourceContext.RegisterPotentialSource(target, source, 0.35f);
            }
        }

        /// <summary>
        /// Reads a private field by reflection and returns the fallback when the instance is null,
        /// the field is missing or its value is not a T. Example: without timeOfLastEffect, -10
        /// plus the cooldown stays below any Time.time, so the cooldown check never blocks.
        /// </summary>
        private static T GetField<T>(object instance, string name, T fallback)
        {
            if (instance == null) return fallback;
            var field = AccessTools.Field(instance.GetType(), name);
            if (field == null) return fallback;
            var value = field.GetValue(instance);
            return value is T typed ? typed : fallback;
        }
    }
}
