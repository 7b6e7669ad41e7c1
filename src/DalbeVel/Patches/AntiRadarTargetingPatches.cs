using HarmonyLib;
using UnityEngine;
using DalbeVel.Cards;

namespace DalbeVel.Patches
{
    // Helper class для визуального эффекта при уклонении от вражеского радара
    internal static class AntiRadarEffectHelper
    {
        // Cooldown для эффекта, чтобы не спавнить слишком много эффектов при постоянном преследовании
        private static float lastEffectTime = 0f;
        /// <summary>
        /// One static timestamp serves every player, so after any evasion effect, no player shows
        /// another for 1.5 seconds.
        /// </summary>
        private const float EFFECT_COOLDOWN = 1.5f;

        public static void PlayRadarEvadeEffect(Player player)
        {
            if (player == null) return;

            // Cooldown проверка
            if (Time.time - lastEffectTime < EFFECT_COOLDOWN) return;
            // The timestamp is set before the effect plays, so an effect that fails still starts
            // the cooldown.
            lastEffectTime = Time.time;

            // Используем ShieldEffect с голубым цветом (иммунитет к прицелу = щит)
            Color effectColor = new Color(0.4f, 0.8f, 1f, 0.8f); // Голубой
            Effects.ShieldEffect.PlayShieldEffect(player, effectColor, 0.6f, 0.6f);
        }
    }

    // Патч 1: PlayerManager.GetClosestPlayer (возвращает ближайшего игрока без учета направления)
    [HarmonyPatch(typeof(PlayerManager), nameof(PlayerManager.GetClosestPlayer))]
    [HarmonyPatch(new System.Type[] { typeof(Vector2), typeof(bool) })]
    public class GetClosestPlayerPatch
    {
        [HarmonyPostfix]
        public static void Postfix(ref Player __result, Vector2 refPos, bool needVision)
        {
            // Если найденный игрок уклоняется от радара - ищем следующего
            if (__result == null) return;

            if (ImmunityAntiRadarCard.HasImmunity(__result))
            {
                // Игрок невидим для радаров - исключаем и ищем снова
                Player excludedPlayer = __result;
                // The replacement can be null when every other player is immune, dead, inactive or
                // out of sight; callers then receive no target.
                __result = FindClosestPlayerWithoutImmunity(refPos, excludedPlayer, needVision);

                // ВАЖНО: Проигрываем эффект уклонения когда радар нашёл иммунного игрока
                AntiRadarEffectHelper.PlayRadarEvadeEffect(excludedPlayer);
            }
        }

        private static Player FindClosestPlayerWithoutImmunity(Vector2 pos, Player excluded, bool needVision)
        {
            if (PlayerManager.instance?.players == null) return null;

            Player closest = null;
            float minDistance = float.MaxValue;

            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null || player == excluded) continue;
                if (player.data == null || player.data.dead) continue;
                if (!player.gameObject.activeInHierarchy) continue;
                if (ImmunityAntiRadarCard.HasImmunity(player)) continue;
                // Line of sight is checked only when the caller asked for it, matching the
                // needVision argument of the original call.
                if (needVision && !PlayerManager.instance.CanSeePlayer(pos, player).canSee) continue;

                float distance = Vector2.Distance(pos, player.data.playerVel.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = player;
                }
            }

            return closest;
        }
    }

    // Патч 2: PlayerManager.GetClosestPlayer (с forward - учитывает направление)
    [HarmonyPatch(typeof(PlayerManager), nameof(PlayerManager.GetClosestPlayer))]
    [HarmonyPatch(new System.Type[] { typeof(Vector2), typeof(Vector2) })]
    public class GetClosestPlayerForwardPatch
    {
        [HarmonyPostfix]
        public static void Postfix(ref Player __result, Vector2 refPos, Vector2 forward)
        {
            // Если найденный игрок уклоняется от радара - ищем следующего
            if (__result == null) return;

            if (ImmunityAntiRadarCard.HasImmunity(__result))
            {
                // Игрок невидим для радаров - исключаем и ищем снова
                Player excludedPlayer = __result;
                __result = FindClosestPlayerWithoutImmunity(refPos, forward, excludedPlayer);

                // ВАЖНО: Проигрываем эффект уклонения когда радар нашёл иммунного игрока
                AntiRadarEffectHelper.PlayRadarEvadeEffect(excludedPlayer);
            }
        }

        private static Player FindClosestPlayerWithoutImmunity(Vector2 refPos, Vector2 forward, Player excluded)
        {
            if (PlayerManager.instance?.players == null) return null;

            Player closest = null;
            float minScore = float.MaxValue;

            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null || player == excluded) continue;
                if (player.data == null || player.data.dead) continue;
                if (!player.gameObject.activeInHierarchy) continue;
                if (ImmunityAntiRadarCard.HasImmunity(player)) continue;

                // This overload always requires line of sight, even though its original signature
                // has no vision flag.
                if (!PlayerManager.instance.CanSeePlayer(refPos, player).canSee) continue;

                // Вычисляем score с учетом направления
                float distance = Vector2.Distance(refPos, player.data.playerVel.position);
                float angleFactor = Vector2.Angle(forward, player.data.playerVel.position - refPos);
                // Degrees are added to distance units, so one degree off-axis weighs as much as
                // one unit of distance. A player 10 units away at 30 degrees scores 40 and wins
                // over one 5 units away at 90 degrees, which scores 95.
                float score = distance + angleFactor;

                if (score < minScore)
                {
                    minScore = score;
                    closest = player;
                }
            }

            return closest;
        }
    }

    // Патч 3: BounceEffectRetarget.FindTarget (поиск цели для отскока)
    [HarmonyPatch(typeof(BounceEffectRetarget), "FindTarget")]
    public class TargetBouncePatch
    {
        [HarmonyPostfix]
        public static void Postfix(BounceEffectRetarget __instance, ref Player __result, HitInfo hit)
        {
            // Если цель для отскока уклоняется от радара - ищем следующего
            if (__result == null) return;

            if (ImmunityAntiRadarCard.HasImmunity(__result))
            {
                // Игрок невидим для радаров - исключаем и ищем снова
                Player excludedPlayer = __result;
                // The search starts 0.1 units off the hit surface along its normal, so the
                // visibility check starts beside the surface rather than exactly on it. For
                // example, normal (0, 1) moves the point 0.1 up.
                Vector3 searchPos = __instance.transform.position + (Vector3)(hit.normal * 0.1f);
                __result = FindVisiblePlayerWithoutImmunity(searchPos, excludedPlayer);

                // ВАЖНО: Проигрываем эффект уклонения по цели преследователя
                AntiRadarEffectHelper.PlayRadarEvadeEffect(excludedPlayer);
            }
        }

        private static Player FindVisiblePlayerWithoutImmunity(Vector3 pos, Player exclude)
        {
            if (PlayerManager.instance?.players == null) return null;

            Player closest = null;
            float minDistance = float.MaxValue;

            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null || player == exclude) continue;
                if (player.data == null || player.data.dead) continue;
                if (!player.gameObject.activeInHierarchy) continue;
                if (ImmunityAntiRadarCard.HasImmunity(player)) continue;

                if (!PlayerManager.instance.CanSeePlayer(pos, player).canSee) continue;

                // Distance here uses transform.position, while the GetClosestPlayer patches
                // measure from playerVel.position.
                float distance = Vector3.Distance(pos, player.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = player;
                }
            }

            return closest;
        }
    }
}
