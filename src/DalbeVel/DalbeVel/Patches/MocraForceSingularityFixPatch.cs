/*
 * Marks the duration of OutOfBoundsHandler.LateUpdate with shared static flags and uses them to
 * change behaviour for players with OobImmunityMono. During that frame those players take no
 * damage, and they report as blocking. That report switches the boundary push from 400 to 200.
 * Other patches cancel slow effects for players with AntiSlowMono: the game's own slow methods,
 * ModdingUtils ReversibleEffect modifiers and two Gold Cards components. The external patches are
 * found and applied by reflection when ApplyPatches is called, and they fail with a log entry or
 * silently if the target is absent.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using DalbeVel.Effects;

namespace DalbeVel.Patches
{
    /// <summary>
    /// Фикс OOB (out-of-bounds): в OOB-кадре не даёт наносить урон тем, у кого есть OobImmunityMono,
    /// и вдвое уменьшает силу отталкивания от границы для них.
    /// </summary>
    [HarmonyPatch(typeof(OutOfBoundsHandler), "LateUpdate")]
    internal static class OutOfBoundsHandlerFramePatch
    {
        /// <summary>
        /// The prefix raises the flag that HealthHandlerOobPatch, BlockIsBlockingOobPatch and
        /// AntiKnockbackHelper read while LateUpdate runs.
        /// </summary>
        static void Prefix() => OobImmunityState.IsOobFrame = true;
        /// <summary>
        /// Both flags are cleared after LateUpdate, so nothing outside the boundary frame sees
        /// them.
        /// </summary>
        static void Postfix()
        {
            OobImmunityState.IsOobFrame = false;
            OobImmunityState.IsImmunityRedirect = false;
        }

        /// <summary>
        /// Replaces every float constant 400 loaded in LateUpdate with a call to GetOobForce. Other
        /// constants pass through unchanged.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instr in instructions)
            {
                // Подменяем константу силы 400 на вызов, учитывающий иммунитет
                if (instr.opcode == OpCodes.Ldc_R4 && instr.operand is float value && value == 400f)
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(OutOfBoundsHandlerFramePatch), nameof(GetOobForce)));
                else
                    yield return instr;
            }
        }

        /// <summary>
        /// Gives 200 only once the redirect flag was set earlier in the same LateUpdate, otherwise
        /// the original 400.
        /// </summary>
        static float GetOobForce()
        {
            return OobImmunityState.IsImmunityRedirect ? 200f : 400f;
        }
    }

    [HarmonyPatch(typeof(Block), "IsBlocking")]
    internal static class BlockIsBlockingOobPatch
    {
        /// <summary>
        /// Changes the result only when the game says not blocking, the OOB frame is active, and
        /// the block's object has OobImmunityMono.
        /// </summary>
        static void Postfix(Block __instance, ref bool __result)
        {
            if (__result) return;
            if (!OobImmunityState.IsOobFrame) return;
            if (__instance.gameObject.GetComponent<OobImmunityMono>() == null) return;

            __result = true; // в OOB-кадре иммунитет трактует это как "кто-то будет блокировать"
            OobImmunityState.IsImmunityRedirect = true;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "CallTakeDamage")]
    internal static class HealthHandlerOobPatch
    {
        /// <summary>
        /// Returning false skips CallTakeDamage entirely. Outside the OOB frame, and for objects
        /// without OobImmunityMono, damage goes through.
        /// </summary>
        static bool Prefix(HealthHandler __instance)
        {
            // 1) Нормальная игра: OobImmunityMono НЕ трогаем (обычное поведение)
            if (!OobImmunityState.IsOobFrame) return true;

            // 2) OOB-кадр и у цели есть OOB-иммунитет → пропускаем урон
            if (__instance.gameObject.GetComponent<global::DalbeVel.Effects.OobImmunityMono>() == null)
                return true;

            return false;
        }
    }

    [HarmonyPatch(typeof(global::CharacterStatModifiers), "AddSlowAddative")]
    public class AntiSlowPatch_AddSlowAddative
    {
        /// <summary>
        /// Drops the added slow for AntiSlowMono holders and shows the green shield each time. This
        /// path has no cooldown.
        /// </summary>
        public static bool Prefix(global::CharacterStatModifiers __instance, float slowToAdd, float maxValue, bool isFastSlow)
        {
            Player player = __instance.GetComponent<Player>();
            if (player != null && player.gameObject.GetComponent<AntiSlowMono>() != null)
            {
                // Воспроизводим визуальные и звуковые эффекты при попытке замедления
                PlayResistEffects(player);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Also called by the other anti-slow prefixes and the external-mod prefixes. It has no
        /// cooldown of its own, so callers that need one must check it first.
        /// </summary>
        public static void PlayResistEffects(Player player)
        {
            // Изумрудный щит при успешном резисте замедления
            Color shieldColor = new Color(0.2f, 1f, 0.6f, 1f); // ярко-зеленый (изумрудный)
            global::DalbeVel.Effects.ShieldEffect.PlayShieldEffect(player, shieldColor, 1.0f, 0.8f);
        }
    }

    [HarmonyPatch(typeof(global::CharacterStatModifiers), "RPCA_AddSlow")]
    public class AntiSlowPatch_RPCA_AddSlow
    {
        /// <summary>
        /// Covers the networked slow RPC, so slows sent from other clients are refused too.
        /// </summary>
        public static bool Prefix(global::CharacterStatModifiers __instance, float slowToAdd, bool isFastSlow)
        {
            Player player = __instance.GetComponent<Player>();
            if (player != null && player.gameObject.GetComponent<AntiSlowMono>() != null)
            {
                // Воспроизводим визуальные и звуковые эффекты при попытке замедления
                AntiSlowPatch_AddSlowAddative.PlayResistEffects(player);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Targets only the DoSlowDown overload that takes a single float. Blocking it shows nothing,
    /// because the earlier slow entry points already showed the effect.
    /// </summary>
    [HarmonyPatch(typeof(global::CharacterStatModifiers), "DoSlowDown", new System.Type[] { typeof(float) })]
    public class AntiSlowPatch_DoSlowDown
    {
        public static bool Prefix(global::CharacterStatModifiers __instance, float newSlow)
        {
            Player player = __instance.GetComponent<Player>();
            if (player != null && player.gameObject.GetComponent<AntiSlowMono>() != null)
            {
                // Эффекты уже воспроизведены в других методах
                return false;
            }
            return true;
        }
    }

    // Универсальный патч для ReversibleEffect из ModdingUtils
    public static class ReversibleEffectUniversalPatch
    {
        /// <summary>
        /// Minimum 0.5 s between shields from the ReversibleEffect path. Several effects applied at
        /// once then show one shield.
        /// </summary>
        private const float EFFECT_COOLDOWN = 0.5f;
        
        // Ссылка на тип ReversibleEffect из ModdingUtils
        private static bool initialized = false;
        private static Type reversibleEffectType = null;
        private static System.Reflection.FieldInfo playerField = null;
        private static System.Reflection.FieldInfo characterStatModifiersModifierField = null;
        private static System.Reflection.FieldInfo movementSpeedMultField = null;
        private static System.Reflection.FieldInfo jumpMultField = null;
        
        // Таймер для кулдауна эффекта
        private static float lastEffectTime = -1f;
        
        /// <summary>
        /// Finds ReversibleEffect, caches its fields, then adds a first-priority prefix to
        /// ApplyModifiers. Any exception is logged and leaves the method unpatched.
        /// </summary>
        public static void ApplyPatch(Harmony harmony)
        {
            try
            {
                // Ищем тип в ВСЕХ загруженных сборках
                FindReversibleEffectType();
                
                if (reversibleEffectType == null)
                {
                    UnityEngine.Debug.LogWarning("[GARRALOR] ReversibleEffect type not found - ModdingUtils not loaded?");
                    return;
                }
                
                // Патчим ApplyModifiers метод
                var applyModifiersMethod = reversibleEffectType.GetMethod("ApplyModifiers", 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                    
                if (applyModifiersMethod == null)
                {
                    UnityEngine.Debug.LogWarning("[GARRALOR] ApplyModifiers method not found in ReversibleEffect");
                    return;
                }
                
                // Кешируем поля
                CacheFields();
                
                var prefixMethod = typeof(ReversibleEffectUniversalPatch).GetMethod("ApplyModifiers_Prefix", 
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    
                // Priority.First makes this prefix run before other prefixes, so it changes the
                // modifier values before they act on them.
                harmony.Patch(applyModifiersMethod, prefix: new HarmonyMethod(prefixMethod) { priority = Priority.First });
                initialized = true;
                
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[GARRALOR] Failed to apply ReversibleEffect patch: " + ex.Message);
            }
        }
        
        /// <summary>
        /// First tries assemblies whose full name contains ModdingUtils, looking up the type's full
        /// name directly. If that finds nothing, it scans every type of every loaded assembly.
        /// </summary>
        private static void FindReversibleEffectType()
        {
            // Сначала ищем в сборках ModdingUtils
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Пропускаем сборки, не относящиеся к ModdingUtils
                    if (!assembly.FullName.Contains("ModdingUtils"))
                        continue;
                    
                    var type = assembly.GetType("ModdingUtils.MonoBehaviours.ReversibleEffect");
                    if (type != null)
                    {
                        reversibleEffectType = type;
                        return;
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
            
            // Ищем во всех типах сборок (fallback для случаев когда assembly name может не содержать ModdingUtils)
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Получаем все типы из сборки (может быть медленно, но нужно для надежности)
                    Type[] types;
                    try
                    {
                        // GetTypes can fail when some types cannot load. The exception's Types
                        // array still holds those that did, with null entries for the rest.
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException reflectionTypeLoadException)
                    {
                        // Если не можем загрузить все типы, используем доступные
                        types = reflectionTypeLoadException.Types;
                    }
                    
                    if (types == null) continue;
                    
                    foreach (var type in types)
                    {
                        // Сравниваем по FullName вместо Name для более надежного поиска
                        if (type != null && type.FullName == "ModdingUtils.MonoBehaviours.ReversibleEffect")
                        {
                            reversibleEffectType = type;
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }
        
        /// <summary>
        /// Looks up the player and characterStatModifiersModifier fields, public or not. Then it
        /// reads movementSpeed_mult and jump_mult from the declared type of the modifier field.
        /// </summary>
        private static void CacheFields()
        {
            if (reversibleEffectType == null) return;
            
            playerField = reversibleEffectType.GetField("player", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            characterStatModifiersModifierField = reversibleEffectType.GetField("characterStatModifiersModifier", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            
            if (characterStatModifiersModifierField != null)
            {
                var characterModifiersType = characterStatModifiersModifierField.FieldType;
                movementSpeedMultField = characterModifiersType.GetField("movementSpeed_mult", 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                jumpMultField = characterModifiersType.GetField("jump_mult", 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            }
        }
        
        /// <summary>
        /// Runs before ReversibleEffect.ApplyModifiers and edits the pending modifier object, so
        /// slowing multipliers never reach the player.
        /// </summary>
        public static void ApplyModifiers_Prefix(object __instance)
        {
            try
            {
                // When field lookup failed, the prefix does nothing and the effect applies
                // normally.
                if (playerField == null || characterStatModifiersModifierField == null) return;
                
                var player = playerField.GetValue(__instance) as Player;
                
                if (player == null) return;
                
                // Есть ли у игрока AntiSlowCard?
                var antiSlowMono = player.GetComponent<global::DalbeVel.Effects.AntiSlowMono>();
                if (antiSlowMono == null) return;
                
                var characterStatModifiersModifier = characterStatModifiersModifierField.GetValue(__instance);
                if (characterStatModifiersModifier == null) return;
                
                bool effectWasPrevented = false;
                
                // Замораживаем movementSpeed_mult если < 1, ставим 1 если был 0
                if (movementSpeedMultField != null)
                {
                    // Example: 0.7 becomes 1, and 0 becomes 1. A value of 1.3 is left as is, so
                    // speed buffs still apply.
                    float currentVal = (float)movementSpeedMultField.GetValue(characterStatModifiersModifier);
                    if (currentVal < 1f)
                    {
                        // Ставим единицу если значение меньше 1 (включая ноль)
                        movementSpeedMultField.SetValue(characterStatModifiersModifier, 1f);
                        effectWasPrevented = true;
                    }
                }
                
                // Замораживаем jump_mult если < 1, ставим 1 если был 0
                if (jumpMultField != null)
                {
                    float currentVal = (float)jumpMultField.GetValue(characterStatModifiersModifier);
                    if (currentVal < 1f)
                    {
                        // Ставим единицу если значение меньше 1 (включая ноль)
                        jumpMultField.SetValue(characterStatModifiersModifier, 1f);
                        effectWasPrevented = true;
                    }
                }
                
                // Проверка кулдауна перед воспроизведением эффекта
                if (effectWasPrevented && UnityEngine.Time.time - lastEffectTime >= EFFECT_COOLDOWN)
                {
                    lastEffectTime = UnityEngine.Time.time;
                    // Воспроизводим щит при подмене модификаторов
                    AntiSlowPatch_AddSlowAddative.PlayResistEffects(player);
                }
            }
            catch (Exception ex)
            {
                // Reflection or cast errors are logged and swallowed, and the original
                // ApplyModifiers still runs.
                UnityEngine.Debug.LogWarning("[GARRALOR] ReversibleEffect patch error: " + ex.Message);
            }
        }
    }
    
    // Специальный класс для внешних модов - аналогично ArmorFirstPatchSystem
    public static class AntiSlowExternalModsPatch
    {
        /// <summary>
        /// ReversibleEffect is patched first. Each Gold Cards target is then looked up by its short
        /// class name and skipped if absent.
        /// </summary>
        public static void ApplyPatches(Harmony harmony)
        {
            // Патч 1: ReversibleEffect (это покрывает универсально много случаев)
            ReversibleEffectUniversalPatch.ApplyPatch(harmony);
            
            // Патч 2: GoldHealth (Gold Cards) OnStart
            TryPatchMethod(harmony, "GoldHealthMono", "OnStart", "GoldHealth OnStart", "GoldHealthOnStartPrefix");
            
            // Патч 3: GoldenGlaze (Gold Cards) DoHitEffect  
            TryPatchMethod(harmony, "GoldenGlazeMono", "DoHitEffect", "Golden Glaze DoHitEffect", "GenericDoHitEffectPrefix");
        }
        
        /// <summary>
        /// Takes the first loaded type whose short Name equals className, then its instance method
        /// methodName, then the named static prefix on this class. Any missing piece returns
        /// without a log entry.
        /// </summary>
        private static void TryPatchMethod(Harmony harmony, string className, string methodName, string displayName, string prefixMethodName)
        {
            try
            {
                // Ищем тип в ВСЕХ загруженных сборках
                Type targetType = null;
                
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        // Получаем все типы из сборки более надежно
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException reflectionTypeLoadException)
                        {
                            // Если не можем загрузить все типы, используем доступные
                            types = reflectionTypeLoadException.Types;
                        }
                        
                        if (types == null) continue;
                        
                        foreach (var type in types)
                        {
                            // Short name only, so a same-named class in another assembly that
                            // loads earlier would be patched instead.
                            if (type != null && type.Name == className)
                            {
                                targetType = type;
                                break;
                            }
                        }
                        
                        if (targetType != null) break;
                    }
                    catch (Exception)
                    {
                        // Иногда сборки могут быть защищены, пропускаем их
                        continue;
                    }
                }
                
                if (targetType == null)
                {
                    return;
                }
                
                var targetMethod = targetType.GetMethod(methodName, 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                    
                if (targetMethod == null)
                {
                    return;
                }
                
                // Используем конкретный метод для префикса
                var prefixMethod = typeof(AntiSlowExternalModsPatch).GetMethod(prefixMethodName,
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    
                if (prefixMethod == null)
                {
                    return;
                }
                
                var harmonyPrefix = new HarmonyMethod(prefixMethod) { priority = Priority.First };
                harmony.Patch(targetMethod, prefix: harmonyPrefix);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[GARRALOR] Failed to patch " + displayName + ": " + ex.Message);
            }
        }
        
        // Специальный метод только для GoldHealthMono.OnStart
        public static bool GoldHealthOnStartPrefix(object __instance)
        {
            try
            {
                var monoBehaviour = __instance as UnityEngine.MonoBehaviour;
                if (monoBehaviour == null) return true;
                
                // Получаем игрока через компонент
                var player = monoBehaviour.GetComponent<Player>();
                
                if (player != null && player.gameObject.GetComponent<AntiSlowMono>() != null)
                {
                    AntiSlowPatch_AddSlowAddative.PlayResistEffects(player);
                    UnityEngine.Object.Destroy(monoBehaviour);
                    return false;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[GARRALOR] Error in GoldHealthOnStartPrefix: " + ex.Message);
            }
            return true;
        }
        
        // Универсальный префикс только для DoHitEffect (Golden Glaze)
        public static bool GenericDoHitEffectPrefix(object __instance, object hit)
        {
            try
            {
                // The hit argument must be non-null. A null hit throws here, is logged below, and
                // lets the original run.
                var hitType = hit.GetType();
                // Reads a public instance field named transform from the hit object and finds the
                // hit player through it.
                var transformField = hitType.GetField("transform", 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                
                UnityEngine.Transform transform = null;
                if (transformField != null)
                {
                    transform = transformField.GetValue(hit) as UnityEngine.Transform;
                }
                    
                if (transform == null) return true;
                
                var player = transform.GetComponent<Player>();
                
                // For AntiSlowMono holders, skips Golden Glaze's hit effect entirely and shows the
                // shield instead.
                if (player != null && player.gameObject.GetComponent<AntiSlowMono>() != null)
                {
                    AntiSlowPatch_AddSlowAddative.PlayResistEffects(player);
                    return false; 
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[GARRALOR] Error in GenericDoHitEffectPrefix: " + ex.Message);
            }
            return true;
        }

    }
}
