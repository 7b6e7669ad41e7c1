/*
 * At battle start, the client that owns each player holding PhoenixSurgeMono broadcasts an RPC
 * that adds a temporary respawn on every client. At point end, each client clears that respawn
 * locally. A Harmony postfix on the phoenix-death RPC runs on the owning client. If the surge
 * respawn is active and the game's respawn count shows a mod respawn was spent, it consumes the
 * surge charge. When that succeeds, it broadcasts RPCs to show the surge text and to mark a
 * pending explosion.
 */
using System.Collections;
using System.Linq;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Patches
{
    public static class PhoenixSurgeHandler
    {
        public static void RegisterHooks()
        {
            GameModeManager.AddHook("BattleStart", OnBattleStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
        }

        private static IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null) continue;
                var data = player.GetComponent<CharacterData>();
                if (data == null) continue;

                var mono = player.GetComponent<PhoenixSurgeMono>();
                if (mono == null) continue;

                // Only the owner sends the RPC, so each player's temporary respawn is added once
                // per battle rather than once per client.
                if (!data.view.IsMine) continue;

                NetworkingManager.RPC(typeof(PhoenixSurgeHandler), nameof(RPC_AddRespawn), player.playerID);
            }
            yield break;
        }

        /// <summary>
        /// Clears state on whichever client runs the hook, with no network call.
        /// </summary>
        private static IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null) continue;
                var mono = player.GetComponent<PhoenixSurgeMono>();
                if (mono == null) continue;
                mono.ClearTempRespawn();
            }
            yield break;
        }

        [UnboundRPC]
        public static void RPC_AddRespawn(int playerID)
        {
            // Returns silently if no player has this ID. The two RPCs below look players up the
            // same way.
            var player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null) return;
            var mono = player.GetComponent<PhoenixSurgeMono>();
            if (mono == null) return;
            mono.AddTempRespawn();
        }

        [UnboundRPC]
        public static void RPC_MarkPendingExplosion(int playerID)
        {
            var player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null) return;
            var mono = player.GetComponent<PhoenixSurgeMono>();
            if (mono == null) return;
            mono.MarkPendingExplosion();
        }

        [UnboundRPC]
        public static void RPC_ShowText(int playerID)
        {
            var player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null) return;
            var mono = player.GetComponent<PhoenixSurgeMono>();
            if (mono == null) return;
            mono.ShowSurgeText();
        }
    }

    /// <summary>
    /// Priority.First makes this postfix run before Phoenix20PhoenixPatch, which uses
    /// Priority.High, on the same method. Surge therefore claims the revive before the Phoenix20
    /// bonus is checked.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.First)]
    public class PhoenixSurgePhoenixPatch
    {
        public static void Postfix(HealthHandler __instance)
        {
            var player = __instance.GetComponent<Player>();
            if (player == null) return;
            var data = __instance.GetComponent<CharacterData>();
            if (data == null) return;

            // Veilborn should handle its own Phoenix revive first.
            var veilbornMono = player.GetComponent<global::DalbeVel.Cards.VeilbornMono>();
            if (veilbornMono != null && veilbornMono.HasActiveRespawn)
                return;

            var mono = player.GetComponent<PhoenixSurgeMono>();
            if (mono == null) return;

            // Only the owning client acts, so the two broadcasts below go out once per death.
            if (!data.view.IsMine) return;

            if (mono.HasActiveRespawn())
            {
                // If the game's remaining count is not below our total, the revive was not one of
                // ours and the surge charge stays.
                if (!ModRespawnTracker.WasOurRespawnConsumed(player))
                    return;

                // The text and explosion RPCs are sent only if consuming the charge succeeds.
                if (mono.TryConsumeRespawn())
                {
                    NetworkingManager.RPC(typeof(PhoenixSurgeHandler), nameof(PhoenixSurgeHandler.RPC_ShowText), player.playerID);
                    NetworkingManager.RPC(typeof(PhoenixSurgeHandler), nameof(PhoenixSurgeHandler.RPC_MarkPendingExplosion), player.playerID);
                }
            }
        }
    }
}
