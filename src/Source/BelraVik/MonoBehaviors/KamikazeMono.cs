/*
 * Makes a player's death set off an explosion: when this component is destroyed while its player
 * is dead, it spawns an orange visual at the player and damages and knocks back visible enemies
 * within 15 units. Update re-counts cards named "Kamikaze" every 0.1 seconds and removes the
 * component once none remain, and removal restores the block action saved in Start. The visual is
 * one static template, built lazily from the first object spawned by the card named "overpower",
 * stripped of its behaviors and cloned per explosion, with a KamikazeSpawner setting up each
 * clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Utils;
using UnityEngine;

namespace DalbeVel.MonoBehaviors;

public class KamikazeMono : MonoBehaviour
{
    /// <summary>
    /// Radius in world units; an enemy at exactly 15 is outside, because the test below is strict.
    /// </summary>
    private readonly float maxDistance = 15f;
    /// <summary>
    /// Seconds between card re-counts in Update; startTime marks the last count.
    /// </summary>
    private readonly float updateDelay = 0.1f;
    /// <summary>
    /// Seconds after timeOfLastEffect before Update sets canTrigger to true.
    /// </summary>
    private readonly float effectCooldown = 0f;

    public Block block;
    public Player player;
    public CharacterData data;
    public Gun gun;
    /// <summary>
    /// Captured in Start and written back in OnDestroy, so the block action returns to what it was
    /// when this component started.
    /// </summary>
    private System.Action<BlockTrigger.BlockTriggerType> originalBlockAction;
    
    /// <summary>
    /// Guards OnDestroy so the explosion fires at most once for this component.
    /// </summary>
    private bool hasDied = false;

    /// <summary>
    /// Cached template shared by every instance; built by the kamikazeVisual getter and kept across
    /// scene loads.
    /// </summary>
    private static GameObject kamikazevisual;
    private float startTime;
    private float timeOfLastEffect;
    private bool canTrigger;
    private bool hasTriggered;
    private int kamikazeCardCount;

    /// <summary>
    /// Components are read from this same GameObject, so it must sit on the player object; block is
    /// dereferenced without a check, so a Block component is required.
    /// </summary>
    void Start()
    {
        player = gameObject.GetComponent<Player>();
        block = gameObject.GetComponent<Block>();
        data = gameObject.GetComponent<CharacterData>();
        gun = gameObject.GetComponent<Gun>();
        ResetEffectTimer();
        ResetTimer();
        canTrigger = true;
        hasTriggered = false;
        originalBlockAction = block.BlockAction;
    }

    /// <summary>
    /// Explodes only when the owner is dead at the moment of destruction; a removal while alive,
    /// such as from Update once no Kamikaze card remains, just restores the block action.
    /// </summary>
    public void OnDestroy()
    {
        if (data != null && data.dead && !hasDied)
        {
            hasDied = true;
            OnPlayerDeath();
        }

        if (block != null)
        {
            block.BlockAction = originalBlockAction;
        }
    }

    private void OnPlayerDeath()
    {
        TriggerKamikazeEffect();
    }

    private void TriggerKamikazeEffect()
    {
        if (player == null) return;

        // Clones the cached template at the player's position; the clone's KamikazeSpawner
        // configures it and removes it after one second.
        Instantiate(
            kamikazeVisual,
            player.transform.position,
            Quaternion.identity
        );

        Vector2 playerPosition = player.transform.position;
        // Copied to an array so the loop works on a snapshot of the player list.
        Player[] players = PlayerManager.instance.players.ToArray();
        
        for (int i = 0; i < players.Length; i++)
        {
            // Also skips the owner, who shares its own teamID.
            if (players[i].teamID == player.teamID)
                continue;
            
            float distance = Vector2.Distance(playerPosition, players[i].transform.position);
            // Line of sight is checked from the owner's position, so a target behind cover takes
            // nothing even within range.
            bool isVisible = PlayerManager.instance.CanSeePlayer(player.transform.position, players[i]).canSee;
            
            // Example: an enemy 10 units away and in view is hit; one 15 or more units away is
            // skipped.
            if (distance < maxDistance && isVisible)
            {
                HealthHandler healthHandler = players[i].GetComponent<HealthHandler>();
                if (healthHandler != null && canTrigger)
                {
                    // Damage vector of length 200 pointing down, with the owner as the damaging
                    // player and its weapon handler object as the source.
                    healthHandler.TakeDamage(
                        200f * Vector2.down,
                        players[i].transform.position,
                        player.data.weaponHandler.gameObject,
                        player,
                        true
                    );
                    
                    // Impulse of 12000 along the line from the owner to the target, pushing the
                    // target outward.
                    healthHandler.TakeForce(
                        (players[i].transform.position - (Vector3)playerPosition).normalized * 12000f,
                        ForceMode2D.Impulse,
                        true,
                        false,
                        0.8f
                    );
                    
                    hasTriggered = true;
                }
            }
        }
    }

    public void Destroy()
    {
        UnityEngine.Object.Destroy(this);
    }

    private void Update()
    {
        // Throttles the count to once per updateDelay; ResetTimer below starts the next wait.
        if (Time.time < startTime + updateDelay)
            return;

        // Rebuilt from zero each pass by exact cardName match.
        kamikazeCardCount = 0;
        for (int i = 0; i < player.data.currentCards.Count; i++)
        {
            if (player.data.currentCards[i].cardName == "Kamikaze")
            {
                kamikazeCardCount++;
            }
        }

        if (kamikazeCardCount > 0)
        {
            ResetTimer();
            if (Time.time >= timeOfLastEffect + effectCooldown)
            {
                canTrigger = true;
            }
            else
            {
                canTrigger = false;
            }
        }
        else
        {
            // No Kamikaze card left: the component removes itself, and OnDestroy then explodes
            // only if the player is dead.
            Destroy();
        }
    }

    private void ResetTimer() 
    {
        startTime = Time.time;
    }
    
    private void ResetEffectTimer() 
    {
        timeOfLastEffect = Time.time;
    }
    
    /// <summary>
    /// Returns the cached template or builds it; returns null when the source card or its spawned
    /// object can't be found, and then tries again on the next call.
    /// </summary>
    public static GameObject kamikazeVisual
    {
        get
        {
            if (kamikazevisual != null)
            {
                return kamikazevisual;
            }

            // CardManager keeps both card lists in private static fields; they are read by
            // reflection and joined so a disabled card is still found.
            IEnumerable<CardInfo> cards = ((ObservableCollection<CardInfo>)typeof(CardManager)
                    .GetField("activeCards", BindingFlags.NonPublic | BindingFlags.Static)
                    .GetValue(null)).ToList().Concat(
                (List<CardInfo>)typeof(CardManager)
                    .GetField("inactiveCards", BindingFlags.NonPublic | BindingFlags.Static)
                    .GetValue(null)
            );
            
            CardInfo overpowerCard = cards.FirstOrDefault(card => card.cardName.ToLower() == "overpower");

            if (overpowerCard == null)
            {
                DalbeVel.LogError("[Kamikaze] Could not find Overpower card for visual effect!");
                return null;
            }

            // The template source is the first entry of the SpawnObjects on the object the card
            // adds to a player.
            SpawnObjects existingOverpowerObject = overpowerCard
                .GetComponent<CharacterStatModifiers>()
                ?.AddObjectToPlayer
                ?.GetComponent<SpawnObjects>();

            if (existingOverpowerObject == null || existingOverpowerObject.objectToSpawn == null ||
                existingOverpowerObject.objectToSpawn.Length == 0)
            {
                DalbeVel.LogError("[Kamikaze] Could not get SpawnObjects from Overpower card!");
                return null;
            }

            // Spawned far above the play area so the template stays out of view; DontDestroyOnLoad
            // keeps it for reuse.
            kamikazevisual = Instantiate(
                existingOverpowerObject.objectToSpawn[0],
                new Vector3(0, 100000, 0),
                Quaternion.identity
            );

            kamikazevisual.name = "E_Kamikaze";
            DontDestroyOnLoad(kamikazevisual);

            ParticleSystem[] particleSystems = kamikazevisual.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                ParticleSystem.MainModule main = particleSystems[i].main;
                main.startSize = 0.5f;
                main.startSpeed = 15f;
                main.startLifetime = 2f;
                main.startColor = new Color(1f, 0.3f, 0f, 1f);
            }

            // GetChild(1) requires at least two children on the template.
            LineEffect lineEffect = kamikazevisual.transform.GetChild(1).GetComponent<LineEffect>();
            if (lineEffect != null)
            {
                lineEffect.colorOverTime.colorKeys = new GradientColorKey[] { 
                    new GradientColorKey(new Color(1f, 0.4f, 0f, 1f), 0.3f) 
                };
                lineEffect.offsetMultiplier = 0f; 
                lineEffect.playOnAwake = true;
            }

            if (kamikazevisual.transform.childCount > 2)
            {
                UnityEngine.Object.Destroy(kamikazevisual.transform.GetChild(2).gameObject);
            }

            // Behaviors that would move, delay, explode or remove the object are stripped, so the
            // template and its clones act only as a visual.
            FollowPlayer followPlayer = kamikazevisual.GetComponent<FollowPlayer>();
            if (followPlayer != null) UnityEngine.Object.Destroy(followPlayer);

            DelayEvent delayEvent = kamikazevisual.GetComponent<DelayEvent>();
            if (delayEvent != null) UnityEngine.Object.Destroy(delayEvent);

            Explosion explosion = kamikazevisual.GetComponent<Explosion>();
            // hitPlayerAction is cleared first, then DestroyImmediate removes the component at
            // once rather than at frame end.
            if (explosion != null)
            {
                explosion.hitPlayerAction = null;
                UnityEngine.Object.DestroyImmediate(explosion);
            }

            Explosion_Overpower explosionOverpower = kamikazevisual.GetComponent<Explosion_Overpower>();
            if (explosionOverpower != null)
            {
                UnityEngine.Object.DestroyImmediate(explosionOverpower);
            }

            RemoveAfterSeconds removeAfterSeconds = kamikazevisual.GetComponent<RemoveAfterSeconds>();
            if (removeAfterSeconds != null) UnityEngine.Object.Destroy(removeAfterSeconds);

            // Added to the template so every clone carries it and runs its Start once spawned.
            kamikazevisual.AddComponent<KamikazeSpawner>();

            return kamikazevisual;
        }
    }

    /// <summary>
    /// Sets up each spawned clone with normal scale, a one-second lifetime and a restarted,
    /// enlarged line effect.
    /// </summary>
    private class KamikazeSpawner : MonoBehaviour
    {
        private void Start()
        {
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            gameObject.AddComponent<RemoveAfterSeconds>().seconds = 1f;
            
            LineEffect line = gameObject.transform.GetChild(1).GetComponent<LineEffect>();
            if (line != null)
            {
                // Clearing the private inited flag and calling the private Init by reflection
                // makes the cloned LineEffect initialize again before its radius and width are set
                // and it plays.
                line.SetFieldValue("inited", false);
                typeof(LineEffect).InvokeMember("Init", 
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, 
                    null, line, new object[] { });

                line.radius = 9;
                line.SetFieldValue("startWidth", 7.6f);
                
                line.Play();
            }
        }
    }
}
