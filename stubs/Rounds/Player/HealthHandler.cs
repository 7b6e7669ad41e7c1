// Stand-in for the game ROUNDS: HealthHandler, a player's damage, healing, knockback, death and revival.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class HealthHandler : Damagable
{
    public Action reviveAction;
    public float regeneration;
    public bool isRespawning;

    private Player player;
    private CharacterData data;
    private CharacterStatModifiers stats;
    private DamageOverTime dot;

    private void Awake()
    {
        player = GetComponent<Player>();
        data = GetComponent<CharacterData>();
        stats = GetComponent<CharacterStatModifiers>();
        dot = GetComponent<DamageOverTime>();
    }

    private void Update()
    {
        if (regeneration > 0f && !data.dead && !isRespawning && data.health < data.maxHealth)
        {
            Heal(regeneration * Time.deltaTime);
        }
    }

    // The networked entry: sends the damage to every client, which then takes it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        if (damage == Vector2.zero)
        {
            return;
        }
        data.view.RPC("RPCA_SendTakeDamage", RpcTarget.All, damage, position, lethal, damagingPlayer != null ? damagingPlayer.playerID : -1);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_SendTakeDamage(Vector2 damage, Vector2 position, bool lethal = true, int playerID = -1)
    {
        if (damage == Vector2.zero)
        {
            return;
        }
        Player damagingPlayer = playerID == -1 ? null : PlayerManager.instance.GetPlayerWithID(playerID);
        GameObject damagingWeapon = null;
        if (damagingPlayer != null && damagingPlayer.data.weaponHandler != null && damagingPlayer.data.weaponHandler.gun != null)
        {
            damagingWeapon = damagingPlayer.data.weaponHandler.gun.gameObject;
        }
        TakeDamage(damage, position, damagingWeapon, damagingPlayer, lethal);
    }

    public override void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        TakeDamage(damage, position, Color.white, damagingWeapon, damagingPlayer, lethal, ignoreBlock);
    }

    // Damage spread over time (stats.secondsToTakeDamageOver) goes through DamageOverTime, which deals it in ticks.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        if (damage == Vector2.zero || data.dead || isRespawning)
        {
            return;
        }
        if (stats.secondsToTakeDamageOver > 0f && dot != null)
        {
            dot.TakeDamageOverTime(damage, position, stats.secondsToTakeDamageOver, 0.25f, dmgColor, damagingWeapon, damagingPlayer, lethal);
            return;
        }
        DoDamage(damage, position, dmgColor, damagingWeapon, damagingPlayer, false, lethal, ignoreBlock);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool healthRemoval = false, bool lethal = true, bool ignoreBlock = false)
    {
        if (damage == Vector2.zero || data.dead || isRespawning)
        {
            return;
        }
        if (!ignoreBlock && data.block != null && data.block.IsBlocking())
        {
            return;
        }
        bool selfDamage = damagingPlayer != null && damagingPlayer == player;
        data.health -= damage.magnitude;
        if (!lethal && data.health < 1f)
        {
            data.health = 1f;
        }

        stats.WasDealtDamage(damage, selfDamage);
        if (damagingPlayer != null && damagingPlayer.data != null)
        {
            damagingPlayer.data.stats.DealtDamage(damage, selfDamage, player);
        }

        if (data.health <= 0f && !data.dead)
        {
            Die(damage);
        }
    }

    private void Die(Vector2 deathDirection)
    {
        if (stats.remainingRespawns > 0)
        {
            data.view.RPC("RPCA_Die_Phoenix", RpcTarget.All, deathDirection);
        }
        else
        {
            data.view.RPC("RPCA_Die", RpcTarget.All, deathDirection);
        }
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die(Vector2 deathDirection)
    {
        if (data.dead)
        {
            return;
        }
        data.dead = true;
        data.health = 0f;
        isRespawning = false;
        if (dot != null)
        {
            dot.StopAllCoroutines();
        }
        PlayerManager.instance.PlayerDied(player);
    }

    // The game's phoenix death: one respawn fewer, and the player comes back at full health a moment after it.
    private const float PhoenixReviveDelay = 0.5f;

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die_Phoenix(Vector2 deathDirection)
    {
        if (data.dead)
        {
            return;
        }
        stats.remainingRespawns--;
        isRespawning = true;
        if (dot != null)
        {
            dot.StopAllCoroutines();
        }
        StartCoroutine(ReviveAfterPhoenixDeath());
    }

    private IEnumerator ReviveAfterPhoenixDeath()
    {
        yield return new WaitForSeconds(PhoenixReviveDelay);
        if (isRespawning)
        {
            Revive(false);
        }
    }

    public void Revive(bool isFullRevive = true)
    {
        if (isFullRevive)
        {
            stats.remainingRespawns = stats.respawns;
        }
        data.dead = false;
        isRespawning = false;
        data.health = data.maxHealth;
        data.playerVel.velocity = Vector2.zero;
        data.block.ResetCD(false);
        data.stunHandler.StopStun();
        data.silenceHandler.StopSilence();
        if (reviveAction != null)
        {
            reviveAction();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(float healAmount)
    {
        if (healAmount == 0f || data.dead || data.health >= data.maxHealth)
        {
            return;
        }
        data.health = Mathf.Clamp(data.health + healAmount, 0f, data.maxHealth);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (force == Vector2.zero || data.dead)
        {
            return;
        }
        data.view.RPC("RPCA_SendTakeForce", RpcTarget.All, force, (int)forceMode, forceIgnoreMass, ignoreBlock, setFlying);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_SendTakeForce(Vector2 force, int forceMode, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (!ignoreBlock && data.block != null && data.block.IsBlocking())
        {
            return;
        }
        data.playerVel.AddForce(force, (ForceMode2D)forceMode, forceIgnoreMass);
    }
}
