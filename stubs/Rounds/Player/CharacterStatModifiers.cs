// Stand-in for the game ROUNDS: CharacterStatModifiers, a player's stat multipliers, respawns and slow (also a card's template of them).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class CharacterStatModifiers : MonoBehaviour
{
    // On the player the current values; on a card's template what ApplyCardStats multiplies
    // (health, movementSpeed, jump, gravity, sizeMultiplier) or adds (the rest).
    public float health = 1f;
    public float movementSpeed = 1f;
    public float jump = 1f;
    public float gravity = 1f;
    public float sizeMultiplier = 1f;
    public float lifeSteal;
    public float regen;
    public int numberOfJumps;
    public int respawns;
    public float secondsToTakeDamageOver;
    public GameObject AddObjectToPlayer;

    public int remainingRespawns;
    public List<GameObject> objectsAddedToPlayer = new List<GameObject>();

    // Movement slow (0..1): slowSlow wears off slowly, fastSlow quickly; slow is what movement uses.
    public float slow;
    public float slowSlow;
    public float fastSlow;

    public Action<Vector2, bool> DealtDamageAction;
    public Action<Vector2, bool> WasDealtDamageAction;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        if (data == null)
        {
            return;
        }
        slowSlow = Mathf.MoveTowards(slowSlow, 0f, Time.deltaTime * 0.3f);
        fastSlow = Mathf.MoveTowards(fastSlow, 0f, Time.deltaTime * 2f);
        slow = Mathf.Min(slow, Mathf.Max(slowSlow, fastSlow));
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddSlow(float slowToAdd, bool isFastSlow = false)
    {
        if (isFastSlow)
        {
            fastSlow = Mathf.Clamp01(Mathf.Max(fastSlow, slowToAdd));
            DoSlowDown(fastSlow);
        }
        else
        {
            slowSlow = Mathf.Clamp01(Mathf.Max(slowSlow, slowToAdd));
            DoSlowDown(slowSlow);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSlowAddative(float slowToAdd, float maxValue = 1f, bool isFastSlow = false)
    {
        if (isFastSlow)
        {
            fastSlow = Mathf.Clamp(fastSlow + slowToAdd, 0f, maxValue);
            DoSlowDown(fastSlow);
        }
        else
        {
            slowSlow = Mathf.Clamp(slowSlow + slowToAdd, 0f, maxValue);
            DoSlowDown(slowSlow);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoSlowDown(float newSlow)
    {
        slow = Mathf.Clamp01(Mathf.Max(slow, newSlow));
    }

    // This player was hurt: its own damage actions and WasDealtDamageTrigger components.
    internal void WasDealtDamage(Vector2 damage, bool selfDamage)
    {
        if (WasDealtDamageAction != null)
        {
            WasDealtDamageAction(damage, selfDamage);
        }
        foreach (WasDealtDamageTrigger trigger in GetComponentsInChildren<WasDealtDamageTrigger>())
        {
            trigger.WasDealtDamage(damage, selfDamage);
        }
    }

    // This player hurt someone: its dealt-damage actions, DealtDamageEffect components and lifesteal.
    internal void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer)
    {
        if (DealtDamageAction != null)
        {
            DealtDamageAction(damage, selfDamage);
        }
        foreach (DealtDamageEffect effect in GetComponentsInChildren<DealtDamageEffect>())
        {
            effect.DealtDamage(damage, selfDamage, damagedPlayer);
        }
        if (lifeSteal != 0f && !selfDamage)
        {
            data.healthHandler.Heal(damage.magnitude * lifeSteal);
        }
    }

    // Applies size and mass after the stats changed.
    public void WasUpdated()
    {
        ConfigureMassAndSize();
    }

    private void ConfigureMassAndSize()
    {
        if (data == null)
        {
            return;
        }
        float scale = sizeMultiplier * Mathf.Pow(Mathf.Max(data.maxHealth, 1f) / 100f, 0.2f);
        transform.localScale = Vector3.one * scale;
        data.playerVel.mass = 100f * scale;
    }

    // Back to the base player: every multiplier 1, nothing added, no slow, base health.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetStats()
    {
        health = 1f;
        movementSpeed = 1f;
        jump = 1f;
        gravity = 1f;
        sizeMultiplier = 1f;
        lifeSteal = 0f;
        regen = 0f;
        numberOfJumps = 0;
        respawns = 0;
        remainingRespawns = 0;
        secondsToTakeDamageOver = 0f;
        slow = 0f;
        slowSlow = 0f;
        fastSlow = 0f;
        foreach (GameObject added in objectsAddedToPlayer)
        {
            if (added != null)
            {
                Destroy(added);
            }
        }
        objectsAddedToPlayer.Clear();
        if (data != null)
        {
            data.maxHealth = 100f;
            data.health = 100f;
            data.healthHandler.regeneration = 0f;
            WasUpdated();
        }
    }
}
