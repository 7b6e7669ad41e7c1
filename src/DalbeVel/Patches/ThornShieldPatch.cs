using HarmonyLib;
using UnityEngine;
using DalbeVel.Effects;
using Photon.Pun;

namespace DalbeVel.Patches
{
    /// <summary>
    /// Thorn Shield: reflects incoming damage back at the attacker.
    /// Patches HealthHandler.DoDamage to intercept incoming damage.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    public class ThornShieldPatch
    {
        
        /// <summary>
        /// Runs after every DoDamage call. damagingPlayer is passed on unchanged, including null.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(
            HealthHandler __instance,
            Vector2 damage,
            Player damagingPlayer)
        {
            // Player component is on the same GameObject as HealthHandler
            Player target = __instance.GetComponent<Player>();
            // Damageables without a Player component are not reflected.
            if (target == null) return;

            // Delegate to ThornShieldMono.
            ThornShieldMono.TryReflectDamage(target, damage, damagingPlayer);
        }
    }
}
