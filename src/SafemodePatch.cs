/*
 * A Harmony prefix on HealthHandler.CallTakeDamage that cancels damage a player deals to
 * themselves with a weapon when they carry SafemodeEffect. In place of the damage, it plays a
 * shield effect that is throttled by a static cooldown.
 */
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using DalbeVel.Effects;
using DalbeVel.Cards;

namespace DalbeVel.Cards
{
    [HarmonyPatch(typeof(HealthHandler))]
    public class SafemodePatch
    {
        private static float lastEffectTime = 0f;
        private const float EFFECT_COOLDOWN = 0.15f;

        [HarmonyPatch("CallTakeDamage")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.High)]
        private static bool CallTakeDamage_BlockBulletSelfDamage(HealthHandler __instance, Vector2 damage, Vector2 position, GameObject damagingWeapon, Player damagingPlayer, bool lethal, Player ___player)
        {
            // Lets the original run unless the attacker is the victim and a weapon object is
            // given.
            if (damagingPlayer == null) return true;
            if (damagingPlayer != ___player) return true;
            if (damagingWeapon == null) return true;

            SafemodeEffect safemode = ___player.GetComponent<SafemodeEffect>();
            if (safemode == null) return true;

            PlayResistEffect(___player);
            // Returning false from a Harmony prefix skips CallTakeDamage, so no damage is applied.
            return false;
        }

        private static void PlayResistEffect(Player player)
        {
            // The timestamp is static, so the 0.15 s throttle is shared by all players: two
            // self-hits within that window, even on different players, show only one effect.
            if (Time.time - lastEffectTime < EFFECT_COOLDOWN) return;
            lastEffectTime = Time.time;

            Color color = new Color(1f, 0.8f, 0.3f, 1f);
            ShieldEffect.PlayShieldEffect(player, color, 0.8f, 0.8f);
        }
    }
}
