/*
 * Drives the Veilborn per-point revive and hooks several HealthHandler, stat-reset and full-reset
 * events for other effects. At battle start, the client owning each Veilborn player decides
 * whether that player gets a temporary respawn this point and broadcasts the choice; point,
 * game-start and game-end hooks clear it. Death postfixes feed HandleNormalDeath and
 * HandlePhoenixDeath, which in lobbies of more than two players resolve the point's first death
 * once, stripping temporary respawns through a shared firstDeathResolved latch. Respawn changes
 * from battle start and deaths go through Send methods that call the RPC directly offline or
 * through NetworkingManager.RPC online.
 */
using HarmonyLib;
using DalbeVel.Cards;
using DalbeVel.MonoBehaviors;
using Photon.Pun;
using System;
using System.Collections;
using System.Linq;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Patches
{
    public static class VeilbornHandler
    {
        /// <summary>
        /// Chance that a player in a two-player game gets a temporary respawn for the point; with
        /// more players it is always granted.
        /// </summary>
        private const float DuelReviveChance = 0.5f;

        /// <summary>
        /// Guards RegisterHooks so repeated calls do not add each hook to GameModeManager a second
        /// time.
        /// </summary>
        private static bool hooksRegistered;
        /// <summary>
        /// Per-point latch: once the first death in a lobby of more than two players is resolved,
        /// later deaths leave other players' respawns alone. Reset at battle start, game start,
        /// game end and by ClearStaticState, and set inside RPC_ResolveFirstDeath on each client
        /// that receives it.
        /// </summary>
        private static bool firstDeathResolved;

        public static void RegisterHooks()
        {
            if (hooksRegistered) return;
            hooksRegistered = true;

            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);
            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, OnGameEnd);
        }

        private static IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            firstDeathResolved = false;
            var count = GetActivePlayerCount(true);
            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null)
                    continue;

                var mono = player.GetComponent<VeilbornMono>();
                if (mono == null)
                    continue;

                // Only the client owning this player rolls, so one decision per player is made and
                // broadcast instead of each client rolling its own random value.
                if (!HasAuthority(player))
                    continue;

                // Dead players are counted too. Example: three playing players give count 3, so
                // the respawn is always added; with two, Random.value below 0.5 adds it, otherwise
                // the player is marked used.
                var shouldAddRespawn = count > 2 || UnityEngine.Random.value < DuelReviveChance;
                SendSetPointState(player.playerID, shouldAddRespawn);
            }

            yield break;
        }

        private static IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            // Only the per-point mono state is cleared here; firstDeathResolved is reset when the
            // next battle starts.
            ClearAllPointState();
            yield break;
        }

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            firstDeathResolved = false;
            ClearAllPointState();
            yield break;
        }

        private static IEnumerator OnGameEnd(IGameModeHandler gm)
        {
            firstDeathResolved = false;
            ClearAllPointState();
            yield break;
        }

        /// <summary>
        /// Called after every normal death on every client. Does nothing with two or fewer playing
        /// players or once the point's first death is resolved; otherwise the dying player's owner
        /// broadcasts a resolve that removes the temporary respawn from every player, the dying one
        /// included.
        /// </summary>
        public static void HandleNormalDeath(Player dyingPlayer)
        {
            if (dyingPlayer == null || GetActivePlayerCount(true) <= 2 || firstDeathResolved)
                return;

            if (!HasAuthority(dyingPlayer))
                return;

            SendResolveFirstDeath(dyingPlayer.playerID, removeDyingRespawn: true);
        }

        /// <summary>
        /// Called after a phoenix revive. If the dying player held a temporary respawn, its owner
        /// broadcasts consuming it and showing the revive text. In lobbies above two players it
        /// also resolves the first death with removeDyingRespawn false, so the dying player is
        /// skipped and only the others lose their respawns.
        /// </summary>
        public static void HandlePhoenixDeath(Player dyingPlayer)
        {
            if (dyingPlayer == null || !HasAuthority(dyingPlayer))
                return;

            var mono = dyingPlayer.GetComponent<VeilbornMono>();
            // Read before the consume RPC is sent, since offline that RPC runs at once and would
            // clear the respawn before this check.
            var consumedTemp = mono != null && mono.HasActiveRespawn;
            var bigLobby = GetActivePlayerCount(true) > 2;

            if (consumedTemp)
            {
                SendConsumeRespawn(dyingPlayer.playerID);
                SendShowText(dyingPlayer.playerID);
            }

            if (bigLobby && !firstDeathResolved)
                SendResolveFirstDeath(dyingPlayer.playerID, removeDyingRespawn: false);
        }

        /// <summary>
        /// Resets the latch and VeilbornMono's static data but leaves hooksRegistered set, so hooks
        /// are not added again.
        /// </summary>
        public static void ClearStaticState()
        {
            firstDeathResolved = false;
            VeilbornMono.ClearStaticData();
        }

        private static void ClearAllPointState()
        {
            if (PlayerManager.instance?.players == null)
                return;

            foreach (var player in PlayerManager.instance.players)
            {
                var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
                mono?.ClearPointState();
            }
        }

        /// <summary>
        /// With includeDead true every player with data who is playing counts; with false the
        /// player must also be active in the hierarchy and not dead. Every call here passes true,
        /// so dead players still count toward the lobby size.
        /// </summary>
        private static int GetActivePlayerCount(bool includeDead = false)
        {
            if (PlayerManager.instance?.players == null)
                return 0;

            return PlayerManager.instance.players.Count(player =>
                player != null &&
                player.data != null &&
                player.data.isPlaying &&
                (includeDead || player.gameObject.activeInHierarchy) &&
                (includeDead || !player.data.dead));
        }

        private static bool HasAuthority(Player player)
        {
            // Offline every player is controlled locally, so this client has authority over all of
            // them; online only the owner of the player's PhotonView does.
            if (PhotonNetwork.OfflineMode) return true;
            return player?.data?.view != null && player.data.view.IsMine;
        }

        private static Player FindPlayer(int playerID)
        {
            // Returns null when no player has the ID, which the RPC handlers below treat as a
            // no-op.
            return PlayerManager.instance?.players?.FirstOrDefault(player => player != null && player.playerID == playerID);
        }

        /// <summary>
        /// Each Send method follows this pattern: offline the matching RPC_ method runs directly,
        /// online it is sent through NetworkingManager.RPC, which locates it on this type by the
        /// nameof name.
        /// </summary>
        private static void SendSetPointState(int playerID, bool shouldAddRespawn)
        {
            if (PhotonNetwork.OfflineMode) RPC_SetPointState(playerID, shouldAddRespawn); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_SetPointState), playerID, shouldAddRespawn);
        }

        private static void SendAddRespawn(int playerID)
        {
            if (PhotonNetwork.OfflineMode) RPC_AddRespawn(playerID); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_AddRespawn), playerID);
        }

        private static void SendRemoveRespawn(int playerID)
        {
            if (PhotonNetwork.OfflineMode) RPC_RemoveRespawn(playerID); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_RemoveRespawn), playerID);
        }

        private static void SendConsumeRespawn(int playerID)
        {
            if (PhotonNetwork.OfflineMode) RPC_ConsumeRespawn(playerID); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_ConsumeRespawn), playerID);
        }

        private static void SendMarkUsed(int playerID)
        {
            if (PhotonNetwork.OfflineMode) RPC_MarkUsed(playerID); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_MarkUsed), playerID);
        }

        private static void SendResolveFirstDeath(int dyingPlayerID, bool removeDyingRespawn)
        {
            if (PhotonNetwork.OfflineMode) RPC_ResolveFirstDeath(dyingPlayerID, removeDyingRespawn); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_ResolveFirstDeath), dyingPlayerID, removeDyingRespawn);
        }

        private static void SendShowText(int playerID)
        {
            if (PhotonNetwork.OfflineMode) RPC_ShowText(playerID); else NetworkingManager.RPC(typeof(VeilbornHandler), nameof(RPC_ShowText), playerID);
        }

        [UnboundRPC]
        public static void RPC_SetPointState(int playerID, bool shouldAddRespawn)
        {
            var player = FindPlayer(playerID);
            var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
            if (mono == null)
                return;

            // Clearing first drops any respawn or used flag left from the previous point before
            // the new outcome is applied.
            mono.ClearPointState();
            if (shouldAddRespawn)
                mono.AddTempRespawn();
            else
                mono.MarkUsed();
        }

        [UnboundRPC]
        public static void RPC_AddRespawn(int playerID)
        {
            var player = FindPlayer(playerID);
            var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
            mono?.AddTempRespawn();
        }

        [UnboundRPC]
        public static void RPC_RemoveRespawn(int playerID)
        {
            var player = FindPlayer(playerID);
            var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
            mono?.RemoveTempRespawn();
        }

        [UnboundRPC]
        public static void RPC_ConsumeRespawn(int playerID)
        {
            var player = FindPlayer(playerID);
            var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
            mono?.ConsumeRespawn();
        }

        [UnboundRPC]
        public static void RPC_MarkUsed(int playerID)
        {
            var player = FindPlayer(playerID);
            var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
            mono?.MarkUsed();
        }

        [UnboundRPC]
        public static void RPC_ShowText(int playerID)
        {
            var player = FindPlayer(playerID);
            var mono = player != null ? player.GetComponent<VeilbornMono>() : null;
            mono?.ShowReviveText();
        }

        [UnboundRPC]
        public static void RPC_ResolveFirstDeath(int dyingPlayerID, bool removeDyingRespawn)
        {
            // Checked again on the receiving side, so if two deaths each send a resolve before
            // either arrives, only the first to arrive strips respawns.
            if (firstDeathResolved)
                return;

            firstDeathResolved = true;

            if (PlayerManager.instance?.players == null)
                return;

            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null)
                    continue;

                // Example: a phoenix death of player 1 sends removeDyingRespawn false, so player 1
                // is skipped while players 0 and 2 lose any active respawn; a normal death passes
                // true and nobody is skipped.
                if (!removeDyingRespawn && player.playerID == dyingPlayerID)
                    continue;

                var mono = player.GetComponent<VeilbornMono>();
                if (mono != null && mono.HasActiveRespawn)
                    mono.RemoveTempRespawn();
            }
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die")]
    public class VeilbornDeathPatch
    {
        /// <summary>
        /// Runs after the die RPC on every client; HandleNormalDeath then limits the work to the
        /// dying player's owner.
        /// </summary>
        public static void Postfix(HealthHandler __instance)
        {
            var player = __instance != null ? __instance.GetComponent<Player>() : null;
            VeilbornHandler.HandleNormalDeath(player);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die_Phoenix")]
    [HarmonyPriority(Priority.First)]
    public class VeilbornPhoenixPatch
    {
        public static void Postfix(HealthHandler __instance)
        {
            var player = __instance != null ? __instance.GetComponent<Player>() : null;
            VeilbornHandler.HandlePhoenixDeath(player);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "Heal")]
    public class VengefulSparkHealPatch
    {
        [HarmonyPrefix]
        public static void Prefix(HealthHandler __instance, ref float healAmount)
        {
            // Zero or negative amounts pass through unchanged.
            if (healAmount <= 0f) return;

            var component = __instance.GetComponent<VengefulSparkEffect>();
            if (component != null && component.hasHealBonus)
            {
                // A 10% bonus while the effect's flag is set: a heal of 20 becomes 22.
                healAmount *= 1.1f;
            }
        }
    }

    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage), new[] {
      typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool)
    })]
    public class VengefulSparkTakeDamagePatch
    {
        // Private field read by reflection; if it is not found, IsPlayerVelocitySimulated treats
        // every non-null velocity as simulated.
        private static readonly System.Reflection.FieldInfo PlayerVelocitySimulatedField = typeof(PlayerVelocity).GetField("simulated", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        [HarmonyPrefix]
        public static void Prefix(HealthHandler __instance, Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon, Player damagingPlayer, bool lethal, bool ignoreBlock)
        {
            // Runs before the original TakeDamage, so the effect sees the hit before health
            // changes. The checks skip zero damage, players not playing, not simulated or dead,
            // and hits taken while blocking unless ignoreBlock is set.
            if (damage == Vector2.zero) return;

            var player = __instance.GetComponent<Player>();
            if (player == null || player.data == null) return;
            if (!player.data.isPlaying) return;
            if (!IsPlayerVelocitySimulated(player.data.playerVel)) return;
            if (player.data.dead) return;
            if (player.data.block != null && player.data.block.IsBlocking() && !ignoreBlock) return;

            var component = player.GetComponent<VengefulSparkEffect>();
            if (component == null) return;

            component.OnDamageReceived(damage, damagingPlayer, damagingWeapon);
        }

        private static bool IsPlayerVelocitySimulated(PlayerVelocity playerVelocity)
        {
            if (playerVelocity == null) return false;
            if (PlayerVelocitySimulatedField == null) return true;
            return (bool)PlayerVelocitySimulatedField.GetValue(playerVelocity);
        }
    }

    [HarmonyPatch(typeof(CharacterStatModifiers), "ResetStats")]
    public class VengefulSparkResetStatsPatch
    {
        [HarmonyPostfix]
        public static void Postfix(CharacterStatModifiers __instance)
        {
            // Each stat reset calls the effect's OnRoundStart when the component is present.
            var component = __instance.GetComponent<VengefulSparkEffect>();
            if (component != null)
            {
                component.OnRoundStart();
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.FullReset))]
    class AuraDebuffResetPatch
    {
        [HarmonyPostfix]
        static void Postfix(Player __instance)
        {
            // After a full reset, each of the three debuff components is reset only if present on
            // this player; SlowStepEffect also receives the player's data.
            if (__instance == null) return;

            var weakened = __instance.GetComponent<WeakenedHealMono>();
            if (weakened != null) weakened.ResetAfterFullReset();

            var slow = __instance.GetComponent<SlowStepEffect>();
            if (slow != null) slow.ResetAfterFullReset(__instance.data);

            var rot = __instance.GetComponent<BloodRotEffect>();
            if (rot != null) rot.ResetAfterFullReset();
        }
    }
}
