/*
 * Keeps a static set of live poison clouds and, at each point end, destroys them and then calls
 * HydraBreathConfig.ResetCooldowns. Clouds add themselves through Register when they are created
 * and remove themselves through Unregister when they are destroyed. The first Register call
 * installs the PointEnd hook.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnboundLib.GameModes;

namespace DalbeVel.Cards
{
    public static class HydraBreathManager
    {
        private static readonly HashSet<HydraBreathPoisonCloud> activeClouds = new HashSet<HydraBreathPoisonCloud>();
        private static bool hooksRegistered = false;

        public static void EnsureInitialized()
        {
            // The flag keeps repeated Register calls from adding the PointEnd handler more than
            // once.
            if (hooksRegistered) return;
            hooksRegistered = true;

            GameModeManager.AddHook("PointEnd", OnPointEnd);
        }

        public static void Register(HydraBreathPoisonCloud cloud)
        {
            EnsureInitialized();
            activeClouds.Add(cloud);
        }

        public static void Unregister(HydraBreathPoisonCloud cloud)
        {
            activeClouds.Remove(cloud);
        }

        private static IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            // Уничтожаем все облака перед сбросом кулдаунов
            var cloudsSnapshot = new List<HydraBreathPoisonCloud>(activeClouds);
            // Loops over a copy of the set. Later OnDestroy calls find their clouds already gone
            // because of the Clear below, and removing a missing entry does nothing.
            foreach (var cloud in cloudsSnapshot)
            {
                // Skips entries that Unity already reports as destroyed.
                if (cloud != null)
                    Object.Destroy(cloud.gameObject);
            }
            activeClouds.Clear();

            HydraBreathConfig.ResetCooldowns();

            yield break;
        }
    }
}
