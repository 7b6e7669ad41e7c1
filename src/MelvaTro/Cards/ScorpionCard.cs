/*
 * Defines the Scorpion card and the per-player behaviour it installs. The card raises damage and
 * health and adds ScorpionHookMono to its holder. That component listens to the holder's block. On
 * a qualifying block by the locally owned player, it targets the nearest live enemy, starts a 5 s
 * cooldown, and fires a hook with a unique ID. The hook goes through RPCA_FireHook, called
 * directly offline or sent over the network otherwise. RPCA_FireHook checks both players again,
 * spawns the hook projectile and attaches its chain and kunai visuals. Point changes, revives and
 * card removal reset the cooldown or tear the hooks down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using CooldownUILib;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using Sonigon;


namespace DalbeVel.Cards
{
    class ScorpionCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The card can be taken only once per player.
            cardInfo.allowMultiple = false;

            // These values match the +20 % damage and +30 % health shown in GetStats.
            gun.damage = 1.2f;

            statModifiers.health = 1.3f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // GetOrAddComponent reuses an existing component on the player, and Initialize then
            // wires it to this player's block.
            ScorpionHookMono mono = player.gameObject.GetOrAddComponent<ScorpionHookMono>();
            mono.Initialize(player, block);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Cleanup runs before Destroy so the block delegate and game-mode hooks are detached
            // at once; OnDestroy calls Cleanup again.
            var mono = player.GetComponent<ScorpionHookMono>();
            if (mono != null)
            {
                mono.Cleanup();
                UnityEngine.Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Scorpion";
        protected override string GetDescription() => "Block hooks and pulls an enemy within 50m. Stuns 1s, slows 30% for 3s.";
        protected override GameObject GetCardArt() => Assets.ScorpionArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Health",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+20%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Ability Cooldown",
                    amount = "5s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

        public override string GetModName() => "BELTAVIK";
    }

    public class ScorpionHookMono : MonoBehaviour
    {
        private static readonly Color SCORPION_YELLOW = new Color(1.0f, 0.82f, 0.08f, 1.0f);
        private static readonly Color SCORPION_BLACK = new Color(0.02f, 0.018f, 0.01f, 1.0f);
        /// <summary>
        /// Seconds between hooks. Update counts cooldownRemaining down from this value, and the UI
        /// shows remaining time out of this total.
        /// </summary>
        private const float COOLDOWN = 5f;
        /// <summary>
        /// Speed passed to every spawned hook projectile in RPCA_FireHook.
        /// </summary>
        internal const float HOOK_FIXED_SPEED = 120f;
        internal const float HOOK_ACTIVE_RANGE = 50f;

        private Player player;
        private CharacterData data;
        private Block block;
        private Gun gun;
        /// <summary>
        /// The exact delegate instance added to BlockAction, kept so Cleanup can remove it with
        /// Delegate.Remove.
        /// </summary>
        private Action<BlockTrigger.BlockTriggerType> blockAction;
        private CooldownUI cooldownUI;
        private float cooldownRemaining;
        private bool isReady = true;
        /// <summary>
        /// Per-owner hook counter shared by all instances, keyed by playerID, and used by
        /// GetNextHookId.
        /// </summary>
        private static readonly Dictionary<int, int> NextHookIdByOwner = new Dictionary<int, int>();

        public void Initialize(Player owner, Block ownerBlock)
        {
            // Visual resources are prewarmed before any hook can be fired.
            ScorpionVisualResources.Prewarm();

            player = owner;
            data = owner.data;
            block = ownerBlock;
            gun = data?.weaponHandler?.gun;

            blockAction = new Action<BlockTrigger.BlockTriggerType>(OnBlock);
            // Appends to any existing block handlers rather than replacing them.
            block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Combine(block.BlockAction, blockAction);

            // Only the player controlled on this client, or any player in offline mode, gets a
            // cooldown indicator; on other clients cooldownUI stays null and Update skips the UI.
            if (data != null && (PhotonNetwork.OfflineMode || data.view.IsMine))
            {
                cooldownUI = CooldownUI.Create(transform, 1.0f);
                cooldownUI.SetIcon("S", SCORPION_YELLOW);
            }

            // Both point start and point end reset the cooldown and clear local hooks, so neither
            // carries over between points.
            GameModeManager.AddHook("PointStart", OnPointReset);
            GameModeManager.AddHook("PointEnd", OnPointReset);

            if (data?.healthHandler != null)
                data.healthHandler.reviveAction += ResetState;
        }

        /// <summary>
        /// Game-mode hook form, a coroutine that does its work at once and ends.
        /// </summary>
        private IEnumerator OnPointReset(IGameModeHandler gm)
        {
            ResetState();
            ScorpionHookProjectile.ClearAllLocal();
            yield break;
        }

        private void ResetState()
        {
            cooldownRemaining = 0f;
            isReady = true;
            cooldownUI?.Hide();
        }

        private void Update()
        {
            if (player == null || data == null)
                return;

            // A dead player's cooldown is frozen, since the countdown below is skipped while dead.
            if (data.dead)
            {
                cooldownUI?.Hide();
                return;
            }

            if (!isReady)
            {
                // Example: right after a hook cooldownRemaining is 5, and at 60 fps it drops by
                // about 0.0167 per frame until it hits 0. It is then clamped to 0 and the hook is
                // ready again.
                cooldownRemaining -= Time.deltaTime;
                if (cooldownRemaining <= 0f)
                {
                    cooldownRemaining = 0f;
                    isReady = true;
                }
            }

            if (cooldownUI == null)
                return;

            if (!isReady && cooldownRemaining > 0f)
                cooldownUI.ShowCooldown(cooldownRemaining, COOLDOWN);
            else
                cooldownUI.Hide();
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // These trigger types are ignored, so only the remaining block trigger types can fire
            // a hook.
            if (trigger == BlockTrigger.BlockTriggerType.ShieldCharge ||
                trigger == BlockTrigger.BlockTriggerType.Echo ||
                trigger == BlockTrigger.BlockTriggerType.Empower)
            {
                return;
            }

            if (!isReady || !IsActiveCombatPlayer(player))
                return;

            // Only the owning client decides to fire, so one block produces one hook rather than
            // one per client.
            bool isLocalOwner = PhotonNetwork.OfflineMode || (data?.view != null && data.view.IsMine);
            if (!isLocalOwner)
                return;

            // Nearest by distance from the player's own position, with no range limit in this
            // search.
            Player closestEnemy = FindClosestEnemy();

            if (!IsActiveCombatPlayer(closestEnemy))
                return;

            Vector2 origin = GetMuzzlePosition();
            // The aim is taken from the muzzle, not from the player's centre. If the enemy sits on
            // the muzzle, the direction would be near zero, so it falls back to the facing given
            // by the sign of localScale.x.
            Vector2 direction = ((Vector2)closestEnemy.transform.position - origin).normalized;
            if (direction.sqrMagnitude < 0.001f)
                direction = player.transform.localScale.x >= 0f ? Vector2.right : Vector2.left;

            // The cooldown starts before the hook is sent, so a second block in the same frame
            // finds isReady false.
            isReady = false;
            cooldownRemaining = COOLDOWN;
            FireHook(origin, direction, closestEnemy.playerID, GetNextHookId());
        }

        private Vector2 GetMuzzlePosition()
        {
            if (gun != null)
                return gun.transform.position;

            return player.transform.position;
        }

        /// <summary>
        /// Skips the owner, inactive players and teammates, and keeps the nearest remaining one; it
        /// returns null when no enemy qualifies.
        /// </summary>
        private Player FindClosestEnemy()
        {
            if (PlayerManager.instance == null)
                return null;

            Player closestEnemy = null;
            float closestDistance = float.MaxValue;

            foreach (Player candidate in PlayerManager.instance.players)
            {
                if (candidate == player || !IsActiveCombatPlayer(candidate) || candidate.teamID == player.teamID)
                    continue;

                float distance = Vector2.Distance(player.transform.position, candidate.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEnemy = candidate;
                }
            }

            return closestEnemy;
        }

        /// <summary>
        /// Counter runs 1..999998 per owner, then wraps to 1. The ID is ownerID × 1,000,000 +
        /// counter, so the owner is encoded in the high digits. For player 2's third hook that
        /// gives 2,000,003. A null player uses key 0.
        /// </summary>
        private int GetNextHookId()
        {
            int ownerID = player != null ? player.playerID : 0;
            if (!NextHookIdByOwner.TryGetValue(ownerID, out int next))
                next = 0;

            next++;
            if (next >= 999999)
                next = 1;

            NextHookIdByOwner[ownerID] = next;
            return ownerID * 1000000 + next;
        }

        /// <summary>
        /// Vectors are split into separate floats for the RPC arguments; offline there is no
        /// network, so the handler is called directly.
        /// </summary>
        private void FireHook(Vector2 origin, Vector2 direction, int targetPlayerID, int hookID)
        {
            if (PhotonNetwork.OfflineMode)
            {
                RPCA_FireHook(player.playerID, targetPlayerID, hookID, origin.x, origin.y, direction.x, direction.y);
            }
            else
            {
                NetworkingManager.RPC(
                    typeof(ScorpionHookMono),
                    nameof(RPCA_FireHook),
                    player.playerID,
                    targetPlayerID,
                    hookID,
                    origin.x,
                    origin.y,
                    direction.x,
                    direction.y);
            }
        }

        [UnboundRPC]
        public static void RPCA_FireHook(int ownerPlayerID, int targetPlayerID, int hookID, float originX, float originY, float dirX, float dirY)
        {
            Player owner = GetPlayerWithID(ownerPlayerID);
            Player target = GetPlayerWithID(targetPlayerID);
            if (!IsActiveCombatPlayer(owner) || !IsActiveCombatPlayer(target) || owner.teamID == target.teamID)
                return;

            Vector2 direction = new Vector2(dirX, dirY);
            // A near-zero direction from the network falls back to right before normalizing, so
            // Normalize never works on a zero vector.
            if (direction.sqrMagnitude < 0.001f)
                direction = Vector2.right;
            direction.Normalize();

            Vector2 actualOrigin = new Vector2(originX, originY);
            float distanceToTarget = Vector2.Distance(actualOrigin, target.transform.position);
            // Spawn offset is a quarter of the origin-to-target distance, clamped to 0.05..0.75. A
            // target 2 units away gives 0.5, one 10 away gives 0.75, and one 0.1 away gives 0.05.
            float visualOffset = Mathf.Min(0.75f, Mathf.Max(0.05f, distanceToTarget * 0.25f));
            Vector3 spawnPos = new Vector3(actualOrigin.x, actualOrigin.y, 0f) + (Vector3)(direction * visualOffset);
            // Points the object's forward axis along the flight direction in the XY plane, with
            // world Z as up.
            Quaternion rotation = Quaternion.LookRotation(new Vector3(direction.x, direction.y, 0f), Vector3.forward);

            GameObject hookObject = CreateLocalHookObject(spawnPos, rotation);
            if (hookObject == null)
                return;

            // The projectile component is added only if the hook object does not already carry
            // one, then given its ID, owner, target, direction and speed.
            ScorpionHookProjectile proj = hookObject.GetComponent<ScorpionHookProjectile>();
            if (proj == null)
                proj = hookObject.AddComponent<ScorpionHookProjectile>();

            proj.Initialize(hookID, ownerPlayerID, targetPlayerID, direction, HOOK_FIXED_SPEED);

            ScorpionChainVisual.Create(ownerPlayerID, hookID, false);
            ScorpionKunaiVisual.Attach(hookObject.transform, direction);
        }

        private static GameObject CreateLocalHookObject(Vector3 spawnPos, Quaternion rotation)
        {
            var go = new GameObject("ScorpionHook");
            go.name = "ScorpionHook";
            go.transform.position = spawnPos;
            go.transform.rotation = rotation;

            // MoveTransform and RayCastTrail are attached disabled, so Unity runs no Update on
            // them. ProjectileHit and RayHitReflect stay enabled.
            var move = go.AddComponent<MoveTransform>();
            move.enabled = false;

            go.AddComponent<ProjectileHit>();
            go.AddComponent<RayHitReflect>();

            var rayCastTrail = go.AddComponent<RayCastTrail>();
            rayCastTrail.enabled = false;

            return go;
        }

        /// <summary>
        /// Undoes Initialize: removes the block delegate, the point hooks and the revive callback.
        /// It also clears this owner's local hooks, passing -1 when the player is gone, and
        /// destroys the cooldown indicator.
        /// </summary>
        public void Cleanup()
        {
            if (block != null && blockAction != null)
                block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Remove(block.BlockAction, blockAction);

            GameModeManager.RemoveHook("PointStart", OnPointReset);
            GameModeManager.RemoveHook("PointEnd", OnPointReset);

            ScorpionHookProjectile.ClearOwnerLocal(player != null ? player.playerID : -1);

            if (data?.healthHandler != null)
                data.healthHandler.reviveAction -= ResetState;

            if (cooldownUI != null)
            {
                UnityEngine.Object.Destroy(cooldownUI.gameObject);
                cooldownUI = null;
            }
        }

        /// <summary>
        /// Also covers the component being destroyed without going through OnRemoveCard.
        /// </summary>
        private void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Counts a player as a valid hook owner or target only when it is present, active in the
        /// scene, playing, alive and not respawning.
        /// </summary>
        private static bool IsActiveCombatPlayer(Player target)
        {
            if (target == null || target.data == null)
                return false;

            if (!target.gameObject.activeInHierarchy)
                return false;

            if (!target.data.isPlaying || target.data.dead)
                return false;

            if (target.data.healthHandler == null || target.data.healthHandler.isRespawning)
                return false;

            return true;
        }

        /// <summary>
        /// Linear search over the current player list; it returns null when no player has that ID
        /// or there is no PlayerManager.
        /// </summary>
        internal static Player GetPlayerWithID(int playerID)
        {
            if (PlayerManager.instance == null)
                return null;

            return PlayerManager.instance.players.FirstOrDefault(p => p != null && p.playerID == playerID);
        }
    }
}
