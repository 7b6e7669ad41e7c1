// Stand-in for the game ROUNDS: Block, a player's shield: cooldown, the block's short window, its actions and extra blocks (also a card's template of block stats).
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Block : MonoBehaviour
{
    // How long one block protects, in seconds.
    public const float BlockDuration = 0.3f;

    // On the player the current values; on a card's template cdMultiplier multiplies, cdAdd and additionalBlocks add.
    public float cooldown = 4f;
    public float cdMultiplier = 1f;
    public float cdAdd;
    public int additionalBlocks;

    public float counter = 1000f;
    public float sinceBlock = 1000f;

    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    public Action<BlockTrigger.BlockTriggerType> FirstBlockActionThatDelays;
    public Action<BlockTrigger.BlockTriggerType> SuperFirstBlockAction;

    private CharacterData data;
    private HealthHandler health;

    // What the RPCA_DoBlock under way asked for; DoBlock reads it when it raises the shield.
    private bool pendingFirstBlock;
    private bool pendingOnlyEffects;
    private BlockTrigger.BlockTriggerType pendingTriggerType;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
        health = GetComponent<HealthHandler>();
    }

    private void Update()
    {
        if (data == null)
        {
            return;
        }
        counter += Time.deltaTime;
        sinceBlock += Time.deltaTime;
        if (data.input != null && data.input.shieldWasPressed)
        {
            data.input.shieldWasPressed = false;
            TryBlock();
        }
    }

    public float Cooldown()
    {
        return (cooldown + cdAdd) * cdMultiplier;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsBlocking()
    {
        return data != null && !data.dead && sinceBlock < BlockDuration;
    }

    // Blocks when the cooldown has passed and the player is free to (alive, not stunned, not silenced).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryBlock()
    {
        if (counter < Cooldown() || data.dead || data.isStunned || data.isSilenced)
        {
            return;
        }
        data.view.RPC("RPCA_DoBlock", RpcTarget.All, true, false, BlockTrigger.BlockTriggerType.Default, Vector3.zero, false);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoBlock(bool firstBlock, bool dontSetCD = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default(Vector3), bool onlyBlockEffects = false)
    {
        if (data.dead)
        {
            return;
        }
        if (firstBlock && !dontSetCD)
        {
            counter = 0f;
        }
        pendingFirstBlock = firstBlock;
        pendingOnlyEffects = onlyBlockEffects;
        pendingTriggerType = triggerType;
        Vector3 position = useBlockPos == Vector3.zero ? transform.position : useBlockPos;
        DoBlock(null, data.aimDirection, position);
        if (firstBlock && additionalBlocks > 0)
        {
            StartCoroutine(AdditionalBlocks(triggerType));
        }
    }

    // The shield takes effect at hitPos: with no projectile it goes up (unless only the effects were asked for)
    // and the block actions and BlockTrigger components run; with one, that projectile is blocked.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoBlock(GameObject projectile, Vector3 forward, Vector3 hitPos)
    {
        if (projectile != null)
        {
            blocked(projectile, forward, hitPos);
            return;
        }
        if (!pendingOnlyEffects)
        {
            sinceBlock = 0f;
        }
        BlockTrigger.BlockTriggerType type = pendingTriggerType;
        if (pendingFirstBlock)
        {
            if (SuperFirstBlockAction != null)
            {
                SuperFirstBlockAction(type);
            }
            if (FirstBlockActionThatDelays != null)
            {
                FirstBlockActionThatDelays(type);
            }
        }
        if (BlockAction != null)
        {
            BlockAction(type);
        }
        foreach (BlockTrigger trigger in GetComponentsInChildren<BlockTrigger>())
        {
            trigger.DoBlock(type);
        }
    }

    // A projectile met the raised shield: it can no longer hit this player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void blocked(GameObject projectile, Vector3 forward, Vector3 hitPos)
    {
        ProjectileHit hit = projectile.GetComponent<ProjectileHit>();
        if (hit != null)
        {
            hit.AddPlayerToHeld(health);
        }
    }

    private IEnumerator AdditionalBlocks(BlockTrigger.BlockTriggerType triggerType)
    {
        for (int i = 0; i < additionalBlocks; i++)
        {
            yield return new WaitForSeconds(BlockDuration);
            if (data.dead)
            {
                yield break;
            }
            RPCA_DoBlock(false, true, triggerType);
        }
    }

    // Ready to block at once.
    public void ResetCD(bool soundPlay)
    {
        counter = Cooldown();
    }

    public void ResetStats()
    {
        cooldown = 4f;
        cdMultiplier = 1f;
        cdAdd = 0f;
        additionalBlocks = 0;
        sinceBlock = 1000f;
        ResetCD(false);
    }
}
