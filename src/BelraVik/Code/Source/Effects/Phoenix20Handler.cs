/*
 * On each battle start, the client with authority over each player holding Phoenix20Mono rolls a
 * 50% chance and broadcasts the result, so every client sets the same bonus-respawn state. Point
 * end, game start and game end clear that state on every player locally. A Harmony postfix on the
 * phoenix-death RPC sends the player's death to the owning client. That client skips the bonus
 * while Veilborn or PhoenixSurge holds an active respawn. Otherwise, if the game's respawn count
 * shows a mod respawn was spent, it broadcasts a consume call. In offline mode the RPC bodies are
 * invoked directly instead of being sent.
 */
using System;
using System.Collections;
using System.Linq;
using ClassesManagerReborn;
using HarmonyLib;
using DalbeVel.Cards;
using DalbeVel.Effects;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Patches
{
    public static class Phoenix20Handler
    {
        /// <summary>
        /// Compared with Random.value, which lies in [0, 1], so about half of all battles grant the
        /// bonus.
        /// </summary>
        private const float BonusRespawnChance = 0.5f;
        /// <summary>
        /// Makes RegisterHooks add the four hooks only once. Nothing in this class sets the flag
        /// back to false.
        /// </summary>
        private static bool hooksRegistered;

        public static void RegisterHooks()
        {
            if (hooksRegistered)
                return;

            hooksRegistered = true;
            GameModeManager.AddHook("BattleStart", OnBattleStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
            GameModeManager.AddHook("GameStart", OnGameStart);
            GameModeManager.AddHook("GameEnd", OnGameEnd);
        }

        private static IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            if (PlayerManager.instance?.players == null)
                yield break;

            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null)
                    continue;

                var comp = player.GetComponent<Phoenix20Mono>();
                // Only the owning client rolls (or any client when offline), so each player gets
                // one roll per battle and not one per connected client.
                if (comp == null || !HasAuthority(player))
                    continue;

                // A false result is broadcast too, so that RPC_SetPointState still clears the
                // previous state on every client.
                bool shouldAddRespawn = UnityEngine.Random.value < BonusRespawnChance;
                SendSetPointState(player.playerID, shouldAddRespawn);
            }
        }

        private static IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ClearAllPointState();
            yield break;
        }

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            ClearAllPointState();
            yield break;
        }

        private static IEnumerator OnGameEnd(IGameModeHandler gm)
        {
            ClearAllPointState();
            yield break;
        }

        public static void ClearStaticState()
        {
            ClearAllPointState();
        }

        private static void ClearAllPointState()
        {
            if (PlayerManager.instance?.players == null)
                return;

            foreach (var player in PlayerManager.instance.players)
            {
                var comp = player != null ? player.GetComponent<Phoenix20Mono>() : null;
                if (comp != null)
                    comp.ClearPointState();
            }
        }

        private static bool HasAuthority(Player player)
        {
            if (PhotonNetwork.OfflineMode)
                return true;

            // Online, authority means this client owns the player's PhotonView.
            return player?.data?.view != null && player.data.view.IsMine;
        }

        private static Player FindPlayer(int playerID)
        {
            return PlayerManager.instance?.players?.FirstOrDefault(player => player != null && player.playerID == playerID);
        }

        private static void SendSetPointState(int playerID, bool shouldAddRespawn)
        {
            // Offline, the handler runs locally instead of being routed through NetworkingManager.
            // SendConsumeBonusRespawn below follows the same pattern.
            if (PhotonNetwork.OfflineMode)
                RPC_SetPointState(playerID, shouldAddRespawn);
            else
                NetworkingManager.RPC(typeof(Phoenix20Handler), nameof(RPC_SetPointState), playerID, shouldAddRespawn);
        }

        private static void SendConsumeBonusRespawn(int playerID)
        {
            if (PhotonNetwork.OfflineMode)
                RPC_ConsumeBonusRespawn(playerID);
            else
                NetworkingManager.RPC(typeof(Phoenix20Handler), nameof(RPC_ConsumeBonusRespawn), playerID);
        }

        [UnboundRPC]
        public static void RPC_SetPointState(int playerID, bool shouldAddRespawn)
        {
            var player = FindPlayer(playerID);
            var comp = player != null ? player.GetComponent<Phoenix20Mono>() : null;
            if (comp == null)
                return;

            // Clearing first means the component reflects only the latest roll and does not carry
            // state over from an earlier battle.
            comp.ClearPointState();
            if (shouldAddRespawn)
                comp.AddBonusRespawn();
        }

        [UnboundRPC]
        public static void RPC_ConsumeBonusRespawn(int playerID)
        {
            var player = FindPlayer(playerID);
            var comp = player != null ? player.GetComponent<Phoenix20Mono>() : null;
            if (comp != null)
                comp.ConsumeBonusRespawn();
        }

        /// <summary>
        /// Checked in this order: authority, then whether Veilborn or PhoenixSurge owns the revive,
        /// then whether a bonus exists, then whether the game's count shows a mod respawn was used.
        /// </summary>
        public static void HandlePhoenixDeath(Player player)
        {
            if (player == null || !HasAuthority(player))
                return;

            var veilborn = player.GetComponent<global::DalbeVel.Cards.VeilbornMono>();
            // While Veilborn or PhoenixSurge has an active respawn, the revive is treated as
            // theirs and the Phoenix20 bonus is left untouched.
            if (veilborn != null && veilborn.HasActiveRespawn)
                return;

            var phoenixSurge = player.GetComponent<PhoenixSurgeMono>();
            if (phoenixSurge != null && phoenixSurge.HasActiveRespawn())
                return;

            var comp = player.GetComponent<Phoenix20Mono>();
            if (comp == null || !comp.HasBonusRespawn)
                return;

            // If the game's remaining count is not below our tracked total, the revive came from
            // somewhere else and the bonus is kept.
            if (!ModRespawnTracker.WasOurRespawnConsumed(player))
                return;

            SendConsumeBonusRespawn(player.playerID);
        }
    }

    /// <summary>
    /// In Harmony, Priority.High runs after Priority.First. That places this postfix after
    /// PhoenixSurgePhoenixPatch on the same method.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    [HarmonyPriority(Priority.High)]
    public class Phoenix20PhoenixPatch
    {
        public static void Postfix(HealthHandler __instance)
        {
            var player = __instance != null ? __instance.GetComponent<Player>() : null;
            Phoenix20Handler.HandlePhoenixDeath(player);
        }
    }
}
