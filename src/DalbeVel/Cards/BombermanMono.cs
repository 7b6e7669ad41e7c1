/*
 * Gives a player a mine ability that fires on a successful block, with a 2-second cooldown counted
 * on every instance but shown in a UI only for the local player. Initialize wires OnBlock into the
 * block's SuperFirstBlockAction, adds a point-end hook and a revive callback, and Update keeps
 * that subscription alive while counting the cooldown down. On a Default block the owning client
 * builds a mine ID and calls RPCA_PlaceMine, directly offline or through NetworkingManager.RPC
 * online, and the static RPCA handlers forward to BombermanMine. The explosion handler removes the
 * mine and draws the effect on every receiving client, but deals damage only where
 * BombermanMine.ShouldApplyDamage allows. Cleanup undoes all wiring once, and OnDestroy runs it
 * without clearing mines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using CooldownUILib;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;

namespace DalbeVel.Cards
{
    public class BombermanMono : MonoBehaviour
    {
        private const float AbilityCooldown = 2f;
        private Player player;
        private Block block;
        private CharacterData data;
        private CooldownUI cooldownUI;
        private float cooldownRemaining;
        private bool initialized;
        private bool cleaned;
        private Action<BlockTrigger.BlockTriggerType> blockAction;

        /// <summary>
        /// Static, so it is shared by every instance and keyed by playerID; it holds the last
        /// sequence number issued to each owner and is not reset by Cleanup.
        /// </summary>
        private static readonly Dictionary<int, int> NextMineIdByOwner = new Dictionary<int, int>();

        public void Initialize(Player owner, Block ownerBlock)
        {
            // A repeat call after setup only refreshes references and moves the subscription to a
            // new block, so the hook, revive callback and UI are not added a second time.
            if (initialized)
            {
                if (owner != null) player = owner;
                data = player != null ? player.data : GetComponent<CharacterData>();
                Block resolvedBlock = ownerBlock != null ? ownerBlock : GetComponent<Block>();
                if (resolvedBlock != null && resolvedBlock != block)
                {
                    if (block != null && blockAction != null)
                    {
                        block.SuperFirstBlockAction -= blockAction;
                    }
                    block = resolvedBlock;
                }
                EnsureBlockSubscription();
                return;
            }

            player = owner;
            block = ownerBlock != null ? ownerBlock : GetComponent<Block>();
            data = owner != null ? owner.data : GetComponent<CharacterData>();

            // Leaving initialized false here means Update stays idle and a later call runs the
            // full setup again.
            if (player == null || block == null || data == null)
            {
                return;
            }

            initialized = true;
            cleaned = false;
            // Kept in a field so EnsureBlockSubscription and Cleanup look for and remove this same
            // delegate.
            blockAction = OnBlock;
            EnsureBlockSubscription();

            // For a remote player cooldownUI stays null, and Update then returns before touching
            // the UI.
            if (data.view != null && data.view.IsMine)
            {
                cooldownUI = CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("B", new Color(1f, 0.25f, 0.08f));
            }

            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);

            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void Update()
        {
            if (!initialized || data == null)
            {
                return;
            }

            // Runs every frame so the ability comes back if the delegate was dropped from the
            // block; the check inside keeps it to one subscription.
            EnsureBlockSubscription();

            if (cooldownRemaining > 0f)
            {
                // Clamped at zero, e.g. 0.05 left with a 0.1 frame gives -0.05, stored as 0.
                cooldownRemaining -= TimeHandler.deltaTime;
                if (cooldownRemaining < 0f) cooldownRemaining = 0f;
            }

            // The countdown keeps running while dead; only the display is hidden.
            if (data.dead)
            {
                cooldownUI?.Hide();
                return;
            }

            if (cooldownUI == null)
            {
                return;
            }

            if (cooldownRemaining > 0f)
            {
                cooldownUI.ShowCooldown(cooldownRemaining, AbilityCooldown);
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Any other trigger type is ignored, so only Default blocks place mines.
            if (triggerType == BlockTrigger.BlockTriggerType.Default)
            {
                TryPlaceMineFromBlock();
            }
        }

        private void EnsureBlockSubscription()
        {
            if (block == null || blockAction == null)
            {
                return;
            }

            // Contains uses delegate equality, so an equal delegate already in the list means one
            // block fires one placement, not several.
            if (block.SuperFirstBlockAction != null && block.SuperFirstBlockAction.GetInvocationList().Contains(blockAction))
            {
                return;
            }

            block.SuperFirstBlockAction += blockAction;
        }

        /// <summary>
        /// БЛОКИРОВАННАЯ СПОСОБНОСТЬ: вызывается только при успешном блоке.
        /// Подключено через block.SuperFirstBlockAction.
        /// </summary>
        public void TryPlaceMineFromBlock()
        {
            if (!initialized || player == null || data == null || data.dead)
            {
                return;
            }

            if (cooldownRemaining > 0f)
            {
                return;
            }

            // Online, only the client that owns this player's view places mines, so each block is
            // sent once; offline every call passes.
            if (!PhotonNetwork.OfflineMode && (data.view == null || !data.view.IsMine))
            {
                return;
            }

            // Cooldown starts before the mine is sent, so a second block within 2 seconds returns
            // at the check above.
            cooldownRemaining = AbilityCooldown;

            Vector3 spawnPos = player.transform.position;
            int mineID = GetNextMineId();

            if (PhotonNetwork.OfflineMode)
            {
                RPCA_PlaceMine(player.playerID, mineID, spawnPos.x, spawnPos.y);
            }
            else
            {
                // The position goes as two floats and the mine ID is made here, so every client
                // gets the same ID for the same mine.
                NetworkingManager.RPC(typeof(BombermanMono), nameof(RPCA_PlaceMine), player.playerID, mineID, spawnPos.x, spawnPos.y);
            }
        }

        private int GetNextMineId()
        {
            int ownerID = player != null ? player.playerID : 0;
            if (!NextMineIdByOwner.TryGetValue(ownerID, out int next))
            {
                next = 0;
            }
            next++;
            if (next >= 999999)
            {
                next = 1;
            }
            NextMineIdByOwner[ownerID] = next;
            // For player 2's third mine this gives 2 * 1000000 + 3 = 2000003. The sequence part
            // wraps from 999998 back to 1, so it stays below 1000000 and IDs of different
            // non-negative owners cannot overlap.
            return ownerID * 1000000 + next;
        }

        private void OnRevive()
        {
            cooldownRemaining = 0f;
            cooldownUI?.Hide();
        }

        /// <summary>
        /// Resets the cooldown and clears mines locally on each client running the hook; yield
        /// break ends the coroutine at once.
        /// </summary>
        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            cooldownRemaining = 0f;
            cooldownUI?.Hide();
            BombermanMine.ClearAllLocal();
            yield break;
        }

        public void Cleanup(bool clearOwnerMines = true)
        {
            // The flag makes later calls do nothing, so OnDestroy after an explicit Cleanup does
            // not repeat the work.
            if (cleaned) return;
            cleaned = true;

            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }
            if (block != null && blockAction != null)
            {
                block.SuperFirstBlockAction -= blockAction;
            }
            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, OnPointEnd);

            if (cooldownUI != null)
            {
                Destroy(cooldownUI.gameObject);
                cooldownUI = null;
            }

            // Online only the owning client sends the clear, so it goes out once; offline it runs
            // directly.
            if (clearOwnerMines && player != null)
            {
                if (PhotonNetwork.OfflineMode)
                {
                    RPCA_ClearOwnerMines(player.playerID);
                }
                else if (data != null && data.view != null && data.view.IsMine)
                {
                    NetworkingManager.RPC(typeof(BombermanMono), nameof(RPCA_ClearOwnerMines), player.playerID);
                }
            }
        }

        private void OnDestroy()
        {
            // Passing false leaves this owner's placed mines in the world when the object is
            // destroyed.
            Cleanup(false);
        }

        [UnboundRPC]
        public static void RPCA_PlaceMine(int ownerPlayerID, int mineID, float x, float y)
        {
            BombermanMine.Place(ownerPlayerID, mineID, new Vector2(x, y));
        }

        [UnboundRPC]
        public static void RPCA_DeactivateMine(int mineID)
        {
            BombermanMine.Deactivate(mineID, true);
        }

        [UnboundRPC]
        public static void RPCA_ClearOwnerMines(int ownerPlayerID)
        {
            BombermanMine.ClearOwner(ownerPlayerID, true);
        }

        [UnboundRPC]
        public static void RPCA_FreezeMine(int mineID, float x, float y)
        {
            BombermanMine.Freeze(mineID, new Vector2(x, y));
        }

        [UnboundRPC]
        public static void RPCA_SyncMineTransform(int mineID, float x, float y, float rotation, float velocityX, float velocityY, float angularVelocity)
        {
            BombermanMine.SyncTransform(mineID, new Vector2(x, y), rotation, new Vector2(velocityX, velocityY), angularVelocity);
        }

        [UnboundRPC]
        public static void RPCA_ExplodeMine(int ownerPlayerID, int mineID, float x, float y)
        {
            Vector2 pos = new Vector2(x, y);

            // Единый колбэк-взрыв: и у владельца, и у остальных клиентов.
            // Так мина исчезает одновременно у всех.
            BombermanMine.RemoveMine(mineID);
            // Removal and effect run on every client that gets this call, before the damage check,
            // so the mine vanishes everywhere.
            BombermanExplosionEffect.Create(pos, BombermanMine.ExplosionRadius);

            // Чужой урон должен применять только владелец мины.
            if (!BombermanMine.ShouldApplyDamage(ownerPlayerID))
            {
                return;
            }

            Player owner = BombermanMine.GetPlayer(ownerPlayerID);
            float damage = BombermanMine.GetOwnerBulletDamage(owner);

            if (PlayerManager.instance == null || PlayerManager.instance.players == null)
            {
                return;
            }

            try
            {
                // The context stays set for the whole loop and is cleared in finally even if a
                // damage call throws.
                ExplosionDamageContext.SetExplosionContext(owner);

                // ToArray iterates a copy, so changes to the player list during damage do not
                // break the loop.
                foreach (Player target in PlayerManager.instance.players.ToArray())
                {
                    if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
                    {
                        continue;
                    }

                    // Targets farther than ExplosionRadius or without line of sight from the blast
                    // point are skipped.
                    float distance = BombermanMine.GetDistanceToPlayer(pos, target);
                    if (distance > BombermanMine.ExplosionRadius)
                    {
                        continue;
                    }

                    if (!BombermanMine.HasLineOfSight(pos, target))
                    {
                        continue;
                    }

                    // The vector points from the mine to the target and is scaled by damage, so
                    // its length is the damage: 40 damage to a target directly right gives (40,
                    // 0). A target at the exact blast point gets Vector2.up instead of a zero
                    // vector.
                    Vector2 knockback = ((Vector2)target.transform.position - pos).normalized;
                    if (knockback == Vector2.zero)
                    {
                        knockback = Vector2.up;
                    }

                    target.data.healthHandler.CallTakeDamage(knockback * damage, pos, null, owner, true);
                }
            }
            finally
            {
                ExplosionDamageContext.ClearContext();
            }
        }
    }
}
