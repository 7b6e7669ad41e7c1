/*
 * Hooks Block's blocked handling: beforehand, a projectile whose shooter has piercing damage still
 * hurts the blocking player and is destroyed; afterwards, the block time is stored in the block's
 * additional data.
 */
using HarmonyLib;
using System;
using UnboundLib;
using UnityEngine;
using DalbeVel.Extensions;

namespace DalbeVel.Patches
{
    [HarmonyPatch(typeof(Block), "blocked")]
    [Serializable]
    class BlockPatchblocked
    {
        static void Prefix(Block __instance, GameObject projectile, Vector3 forward, Vector3 hitPos)
        {
            bool NullifyBullet = false;

            var HI = projectile.GetComponent<ProjectileHit>();
            var HE = (HealthHandler)Traverse.Create(__instance).Field("health").GetValue();

            //Piercing Damage
            if (HI.ownPlayer.data.stats.GetAdditionalData().piercingDamage > 0)
            {

                // Damage is the bullet's damage (or 1 if it cannot deal damage) times
                // piercingDamage, along the bullet's direction. Example: damage 50 and
                // piercingDamage 0.4 give 20.
                HE.TakeDamage((HI.bulletCanDealDeamage ? HI.damage : 1) * HI.ownPlayer.data.stats.GetAdditionalData().piercingDamage * forward.normalized, hitPos, HI.projectileColor, HI.ownWeapon, HI.ownPlayer, true, true);
                NullifyBullet = true;
            }

            if (!NullifyBullet) { return; }
            UnityEngine.GameObject.Destroy(projectile);
        }

        static void Postfix(Block __instance)
        {
            var block = __instance.GetAdditionalData();
            block.timeOfLastSuccessfulBlock = Time.time;
        }
    }
}
