/*
 * Gives the player a timed VampireCastleMono buff when they block, then holds the ability on a
 * cooldown and shows its state on a local cooldown icon. Start hooks OnBlock into the block's
 * action delegate, adds a PointEnd game-mode hook and subscribes to the revive action. OnDestroy
 * takes each of these off again. The single startTime field drives both the buff's remaining time
 * and the cooldown, and Update redraws the icon from it every frame.
 */
using System;
using System.Collections;
using ModdingUtils.MonoBehaviours;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class VampireCastleOnBlock : MonoBehaviour
    {
        /// <summary>
        /// The cooldown counts from activation, so it includes the 5-second duration: a block at
        /// t=20 gives a buff until 25, and the next trigger is possible at 30.
        /// </summary>
        private const float COOLDOWN = 10f;
        private const float DURATION = 5f;
        private float startTime;
        private Player player;
        private Block block;
        private CharacterData data;
        private CooldownUILib.CooldownUI cooldownUI;
        /// <summary>
        /// The delegate is kept so that OnDestroy can remove the same instance that was combined
        /// into BlockAction.
        /// </summary>
        private System.Action<BlockTrigger.BlockTriggerType> blockAction;

        private void Start()
        {
            player = GetComponent<Player>();
            data = GetComponentInParent<CharacterData>();
            block = data.block;

            // Setting the start back by a full cooldown makes the first block trigger at once.
            startTime = Time.time - COOLDOWN;
            blockAction = OnBlock;
            block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Combine(block.BlockAction, blockAction);

            // Only the owning client's view gets a cooldown icon, so cooldownUI stays null on
            // other clients and every UI call is skipped there.
            if (data.view.IsMine)
            {
                cooldownUI = CooldownUILib.CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("V", new Color(0.6f, 0.2f, 0.8f));
            }

            GameModeManager.AddHook("PointEnd", OnPointEnd);
            
            if (data.healthHandler != null)
                data.healthHandler.reviveAction += OnRevive;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType blockTrigger)
        {
            if (Time.time < startTime + COOLDOWN) return;

            // The buff is only added when none is running and the player holds at least one
            // Vampire Castle card.
            if (player.GetComponent<VampireCastleMono>() == null && CardCheck.Amount(player, "Vampire Castle") > 0)
            {
                startTime = Time.time;
                var buff = player.gameObject.AddComponent<VampireCastleMono>();
                // The delayed Destroy removes the buff after DURATION seconds.
                Destroy(buff, DURATION);

            }
        }

        private void Update()
        {
            if (data == null || player == null) return;
            
            // While the player is dead the icon is hidden, and updates stop until they live again.
            if (data.dead)
            {
                cooldownUI?.Hide();
                return;
            }
            
            UpdateUI();
        }

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            bool isActive = player.GetComponent<VampireCastleMono>() != null;
            
            if (isActive)
            {
                float remainingDuration = Mathf.Max(0, (startTime + DURATION) - Time.time);
                cooldownUI.ShowActive(remainingDuration);
            }
            else
            {
                // This counts from the same startTime as the duration. For example, 7 seconds
                // after activation it gives 3, so the icon shows 3 of 10 seconds.
                float remaining = (startTime + COOLDOWN) - Time.time;
                if (remaining > 0)
                    cooldownUI.ShowCooldown(remaining, COOLDOWN);
                else
                    cooldownUI.Hide();
            }
        }
        
        private void OnRevive() => ResetState();
        
        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        /// <summary>
        /// Revive and point end both make the ability ready at once, by backdating startTime the
        /// same way Start does.
        /// </summary>
        private void ResetState()
        {
            startTime = Time.time - COOLDOWN;
            cooldownUI?.Hide();
        }

        /// <summary>
        /// Removes every hook Start added and the icon object, so that a destroyed component no
        /// longer gets block, revive or PointEnd callbacks.
        /// </summary>
        private void OnDestroy()
        {
            if (block != null && blockAction != null)
                block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Remove(block.BlockAction, blockAction);
            
            if (data != null && data.healthHandler != null)
                data.healthHandler.reviveAction -= OnRevive;
            
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);

            if (cooldownUI != null)
                Destroy(cooldownUI.gameObject);
        }
    }
}
