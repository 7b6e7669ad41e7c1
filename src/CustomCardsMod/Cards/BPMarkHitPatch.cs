/*
 * Harmony hooks that drive the Blood Pact mark mechanics. The hit postfix runs on the shooter's
 * client for each unblocked projectile hit on a living player. It triggers the blood buff, queues
 * a delayed bonus hit of 30% against the marked player, and rolls a 50% chance to seal them.
 * DoDamage prefixes let the victim's BloodPactMono adjust incoming damage and record in LastHitBy
 * who last damaged each player; the death prefix reads that record to grant Execute rewards. The
 * block prefix cancels blocks while BPSealedMono reports the player as sealed.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;

namespace DalbeVel.Cards
{
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    static class BPMarkHitPatch
    {
        private const float TargetBonusDamageMultiplier = .3f;
        private const float TargetBonusDamageDelay = .5f;

        static void Postfix(ProjectileHit __instance, Vector2 hitPoint, Vector2 hitNormal, Vector2 vel,
            int viewID, int colliderID, bool wasBlocked)
        {
            // RPCA_DoHit runs on every client. Hits with viewID -1 and blocked hits are ignored.
            if (viewID == -1 || wasBlocked) return;
            if (__instance.ownPlayer == null) return;
            // Online, only the shooter's owner continues, so buffs, bonus damage and seal RPCs are
            // issued once rather than once per client.
            if (!PhotonNetwork.OfflineMode && !__instance.ownPlayer.data.view.IsMine) return;

            PhotonView view = PhotonNetwork.GetPhotonView(viewID);
            if (view == null) return;
            Player hit = view.GetComponent<Player>();
            if (hit == null || hit.data.dead) return;

            BloodPactMono bp = __instance.ownPlayer.GetComponent<BloodPactMono>();
            if (bp == null) return;

            bool isTarget = hit.playerID == bp.MarkedPlayerID;

            // The buff triggers on any damaging hit, whether or not the victim is marked.
            if (__instance.bulletCanDealDeamage) bp.TriggerBloodBuff(hit);

            if (isTarget && __instance.bulletCanDealDeamage)
                ApplyTargetBonusDamage(__instance, hit, hitPoint);

            // The seal roll does not depend on bulletCanDealDeamage. Random.value below 0.5 gives
            // an even chance per marked hit, and the RPC is sent only when the shooter has
            // HasSeal.
            if (isTarget && Random.value < 0.5f)
            {
                BPSealMono sm = __instance.ownPlayer.GetComponent<BPSealMono>();
                if (sm != null && sm.HasSeal)
                    NetworkingManager.RPC(typeof(BPSealMono), nameof(BPSealMono.RPCA_ApplySeal), hit.playerID);
            }
        }

        private static void ApplyTargetBonusDamage(ProjectileHit projectile, Player victim, Vector2 hitPoint)
        {
            if (projectile == null || victim?.data?.healthHandler == null || projectile.ownPlayer == null) return;
            // Example: damage 55 with multiplier 1 gives 55 × 1 × 0.3 = 16.5 bonus damage. A zero
            // or negative result skips the effect entirely.
            float bonusDamage = projectile.damage * projectile.dealDamageMultiplierr * TargetBonusDamageMultiplier;
            if (bonusDamage <= 0f) return;

            // The push direction is the projectile's facing, else the shooter-to-victim line, else
            // straight up, so the damage vector never has zero length.
            Vector2 direction = ((Vector2)projectile.transform.forward).normalized;
            if (direction == Vector2.zero) direction = ((Vector2)(victim.transform.position - projectile.ownPlayer.transform.position)).normalized;
            if (direction == Vector2.zero) direction = Vector2.up;

            // The windup RPC goes out immediately, while the damage itself lands
            // TargetBonusDamageDelay seconds later.
            NetworkingManager.RPC(typeof(BloodPactMono), nameof(BloodPactMono.RPCA_TargetBonusDamageWindup), victim.playerID);
            if (DalbeVel.instance != null)
            {
                // Only IDs and values are passed, not the player objects, so the coroutine can
                // look the players up again after the wait.
                DalbeVel.instance.StartCoroutine(DelayedTargetBonusDamage(projectile.ownPlayer.playerID, victim.playerID, bonusDamage, direction, hitPoint));
            }
        }

        private static IEnumerator DelayedTargetBonusDamage(int ownerID, int victimID, float bonusDamage, Vector2 direction, Vector2 hitPoint)
        {
            yield return new WaitForSeconds(TargetBonusDamageDelay);

            // Both players are resolved again because they may have left or died during the
            // 0.5-second delay.
            Player owner = PlayerManager.instance?.players?.Find(p => p != null && p.playerID == ownerID);
            Player victim = PlayerManager.instance?.players?.Find(p => p != null && p.playerID == victimID);
            if (owner == null || victim?.data?.healthHandler == null || victim.data.dead) yield break;
            if (!PhotonNetwork.OfflineMode && owner.data?.view != null && !owner.data.view.IsMine) yield break;

            BloodPactMono bpm = owner.GetComponent<BloodPactMono>();
            // The bonus is cancelled if the mark moved to someone else during the delay.
            if (bpm == null || bpm.MarkedPlayerID != victimID) yield break;

            // The owner is passed as the damaging player, so BPLastAttackerPatch credits this hit
            // to the shooter for Execute.
            victim.data.healthHandler.CallTakeDamage(direction * bonusDamage, hitPoint, null, owner, true);
            // The impact RPC carries the amount so that every client can show the same effect.
            NetworkingManager.RPC(typeof(BloodPactMono), nameof(BloodPactMono.RPCA_TargetBonusDamageImpact), victim.playerID, bonusDamage);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new System.Type[]
    {
        typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool)
    })]
    static class BPOverdrawDamagePatch
    {
        // damage and lethal are passed by ref so TryProtectOverdrawDamage can change them before
        // DoDamage uses them.
        static void Prefix(HealthHandler __instance, ref Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon, Player damagingPlayer, bool healthRemoval, ref bool lethal, bool ignoreBlock)
        {
            if (__instance == null) return;
            Player owner = __instance.GetComponent<Player>();
            BloodPactMono bp = owner != null ? owner.GetComponent<BloodPactMono>() : null;
            bp?.TryProtectOverdrawDamage(ref damage, ref lethal, __instance, damagingPlayer, ignoreBlock);
        }
    }

    // Tracks who last damaged each player (used to detect the kill for Execute).
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new System.Type[]
    {
        typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool)
    })]
    static class BPLastAttackerPatch
    {
        // Maps a victim's playerID to the playerID that last damaged them. Each entry lasts until
        // that player's next damage overwrites or clears it.
        internal static readonly Dictionary<int, int> LastHitBy = new Dictionary<int, int>();

        static void Prefix(HealthHandler __instance, Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon, Player damagingPlayer)
        {
            Player victim = __instance.GetComponent<Player>();
            if (victim == null) return;
            // Damage with no attacking player clears the record, so a later death from that source
            // credits nobody.
            if (damagingPlayer == null) { LastHitBy.Remove(victim.playerID); return; }
            LastHitBy[victim.playerID] = damagingPlayer.playerID;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.RPCA_Die))]
    static class BPDeathEffectsPatch
    {
        static void Prefix(HealthHandler __instance, Vector2 deathDirection)
        {
            Player dying = __instance.GetComponent<Player>();
            if (dying == null || PlayerManager.instance == null) return;

            // Execute: if someone was marking this player and a BPExecuteMono holder got the kill
            if (!BPLastAttackerPatch.LastHitBy.TryGetValue(dying.playerID, out int killerID)) killerID = -1;
            // Every client runs this prefix, but IsMine lets only the holder's owning client send
            // the reward. A living holder other than the dying player is rewarded only if they
            // marked the dying player and LastHitBy names them; killerID is -1 when no record
            // exists. Example: if player 1 marks player 3 but player 2 lands the last hit, player
            // 1 gets nothing.
            foreach (Player player in PlayerManager.instance.players)
            {
                if (player == null || player.data == null || player.data.dead || player == dying) continue;
                BPExecuteMono em = player.GetComponent<BPExecuteMono>();
                if (em == null || !em.HasExecute || !em.IsMine()) continue;
                BloodPactMono bp = player.GetComponent<BloodPactMono>();
                if (bp == null || bp.MarkedPlayerID != dying.playerID) continue;
                if (killerID != player.playerID) continue;
                NetworkingManager.RPC(typeof(BPExecuteMono), nameof(BPExecuteMono.RPCA_ApplyExecuteReward), player.playerID);
            }
        }
    }

    [HarmonyPatch(typeof(Block), nameof(Block.DoBlock))]
    static class BPSealBlockPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip DoBlock, so a sealed player cannot block. Players
        /// without a seal component block normally.
        /// </summary>
        static bool Prefix(Block __instance)
        {
            Player player = __instance.GetComponent<Player>();
            if (player == null) return true;
            BPSealedMono seal = player.GetComponent<BPSealedMono>();
            return seal == null || !seal.IsSealed;
        }
    }
}
