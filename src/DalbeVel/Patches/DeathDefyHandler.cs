/*
 * Gives DeathDefy players temporary respawns through game-mode hooks and networked calls. At
 * battle start, each player owned by this client that has a DeathDefyMono rolls a chance, and a
 * success is broadcast through RPC_AddRespawn so every client adds the respawn. At point end,
 * every client clears those temporary respawns locally, with no network call. A Harmony postfix on
 * the Phoenix revive checks whether a respawn recorded by ModRespawnTracker was used up; if so it
 * broadcasts the revive text and, when the mono grants one, a further respawn.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using DalbeVel.Effects;

namespace DalbeVel.Patches
{
    // HOOKS: раунд/матч
    public class DeathDefyHandler
    {
        /// <summary>
        /// Adds both coroutines to the game mode's named hooks; nothing here removes them, so this
        /// must run before the first battle for either hook to fire.
        /// </summary>
        public static void RegisterHooks()
        {
            GameModeManager.AddHook("BattleStart", OnBattleStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
        }

        private static IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            // Начало боя: запускаем шанс ВОЗРОЖДЕНИЯ для своих игроков
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null) continue;
                var cd = p.GetComponent<CharacterData>();
                if (cd == null) continue;
                var dd = p.GetComponent<DeathDefyMono>();
                if (dd == null) continue;

                // Only the owning client rolls, so the random result is decided once and spread by
                // RPC rather than rolled separately, and possibly differently, on each client.
                if (!cd.view.IsMine) continue;

                if (dd.TryRollReviveOnBattleStart())
                {
                    // The player is sent by ID because RPC arguments are plain values; each
                    // receiver looks the player up again in RPC_AddRespawn.
                    NetworkingManager.RPC(typeof(DeathDefyHandler), nameof(RPC_AddRespawn), p.playerID);
                }
            }
            yield break;
        }

        private static IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            // Конец раунда: убираем временные Respawn-карты
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null) continue;
                var dd = p.GetComponent<DeathDefyMono>();
                if (dd == null) continue;
                // There is no ownership check here because the respawn added by RPC exists on
                // every client, so each client must clear its own copy.
                dd.ClearTempRespawns();
            }
            yield break;
        }

        // RPC

        [UnboundRPC]
        public static void RPC_AddRespawn(int playerID)
        {
            // If this client has no player with that ID, the call does nothing.
            var p = PlayerManager.instance.players.FirstOrDefault(pl => pl.playerID == playerID);
            if (p == null) return;
            var dd = p.GetComponent<DeathDefyMono>();
            if (dd == null) return;
            dd.AddTempRespawn();
        }

        [UnboundRPC]
        public static void RPC_ShowText(int playerID)
        {
            var p = PlayerManager.instance.players.FirstOrDefault(pl => pl.playerID == playerID);
            if (p == null) return;
            var dd = p.GetComponent<DeathDefyMono>();
            if (dd == null) return;
            dd.ShowReviveText();
        }
    }

    // PATCH:
    // Обработка официального оживления через Phoenix.
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    public class DeathDefyPhoenixPatch
    {
        /// <summary>
        /// Runs on every client after the Phoenix death RPC; the checks below narrow the work to
        /// the owner's client.
        /// </summary>
        public static void Postfix(HealthHandler __instance)
        {
            var player = __instance.GetComponent<Player>();
            if (player == null) return;

            var data = __instance.GetComponent<CharacterData>();
            if (data == null) return;

            var veil = player.GetComponent<Cards.VeilbornMono>();
            // While Veilborn holds an active respawn, this patch does nothing for the death.
            if (veil != null && veil.HasActiveRespawn) return;

            var dd = player.GetComponent<DeathDefyMono>();
            if (dd == null) return;

            if (!data.view.IsMine) return;

            // A Phoenix revive that the tracker did not record as one of this mod's respawns
            // returns here, so neither text nor a new respawn follows.
            if (!ModRespawnTracker.WasOurRespawnConsumed(player))
                return;

            // Если есть возрождения DeathDefy — показать текст
            if (dd.HasDeathDefyRespawns())
            {
                NetworkingManager.RPC(typeof(DeathDefyHandler), nameof(DeathDefyHandler.RPC_ShowText), player.playerID);
            }

            // TryProcessDeathDefyRespawn decides whether another respawn is granted; the result is
            // broadcast so every client adds it.
            if (dd.TryProcessDeathDefyRespawn())
            {
                NetworkingManager.RPC(typeof(DeathDefyHandler), nameof(DeathDefyHandler.RPC_AddRespawn), player.playerID);
            }
        }
    }
}
