/*
 * A Harmony prefix runs before CharacterStatModifiers.ResetStats and zeroes piercingDamage,
 * shuffles and oneCutPending.
 */
using HarmonyLib;

namespace DalbeVel.Extensions
{
    [HarmonyPatch(typeof(CharacterStatModifiers), "ResetStats")]
    class CharacterStatModifiersPatchResetStats
    {
        private static void Prefix(CharacterStatModifiers __instance)
        {
            __instance.GetAdditionalData().piercingDamage = 0f;
            __instance.GetAdditionalData().shuffles = 0;
            __instance.GetAdditionalData().oneCutPending = 0;
        }
    }
}
