/*
 * Applies a burning damage-over-time effect to a player and keeps a registry so that all live
 * burns can be ended when a point finishes. BurnEffect.Apply records the attacker, the victim and
 * the end time, registers the burn with BurnEffectManager and starts a looping fire particle
 * system. Update then deals a share of the victim's max health once per second until the end time,
 * and destroys the component if either player is gone or dead. RefreshDuration moves the end time
 * of a running burn forward, and OnDestroy unregisters the burn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib.GameModes;

namespace DalbeVel.Cards
{
    public static class BurnEffectManager
    {
        /// <summary>
        /// A static set of burns that are not yet destroyed. Register adds to it and OnDestroy
        /// removes from it.
        /// </summary>
        private static readonly HashSet<BurnEffect> activeBurns = new();
        private static bool hooksRegistered = false;
        
        /// <summary>
        /// The PointEnd hook is added once, lazily, on the first Register or explicit call.
        /// </summary>
        public static void EnsureInitialized()
        {
            if (hooksRegistered) return;
            hooksRegistered = true;
            GameModeManager.AddHook("PointEnd", OnPointEnd);
        }
        
        public static void Register(BurnEffect burn)
        {
            EnsureInitialized();
            activeBurns.Add(burn);
        }
        
        public static void Unregister(BurnEffect burn) => activeBurns.Remove(burn);
        
        private static System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            // The loop walks a copy, so removals through Unregister can't change the set being
            // enumerated.
            var burnsCopy = new List<BurnEffect>(activeBurns);
            foreach (var burn in burnsCopy)
            {
                // Unity's null check also skips burns that were already destroyed.
                if (burn != null)
                {
                    burn.StopBurn();
                    Object.Destroy(burn);
                }
            }
            
            activeBurns.Clear();
            yield break;
        }
        
        /// <summary>
        /// Unlike OnPointEnd this does not call StopBurn, but each burn's OnDestroy still stops its
        /// particles.
        /// </summary>
        public static void ClearAll()
        {
            var burnsCopy = new List<BurnEffect>(activeBurns);
            foreach (var burn in burnsCopy)
            {
                if (burn != null)
                {
                    Object.Destroy(burn);
                }
            }
            
            activeBurns.Clear();
        }
    }

    public class BurnEffect : MonoBehaviour
    {
        private Player owner;
        /// <summary>
        /// The ID is kept so the owner can be looked up again if the Player reference is lost or
        /// the owner is dead.
        /// </summary>
        private int ownerID;
        private Player victim;
        private float burnEndTime;
        private float lastDamageTime;
        private const float BURN_DURATION = 2f;
        private const float BURN_DAMAGE_INTERVAL = 1f;
        
        private ParticleSystem fireParticles;
        private GameObject particlesObj;
        private bool isActive = true;
        
        /// <summary>
        /// The fraction of the victim's max health dealt per tick.
        /// </summary>
        private float burnDamagePerTick = 0.025f;
        
        public void Apply(Player attacker, float duration = BURN_DURATION, float damagePerTick = 0.025f)
        {
            owner = attacker;
            // With no attacker the ID is -1, FindPlayerByID returns null, and the burn destroys
            // itself on its first Update during a battle.
            ownerID = attacker != null ? attacker.playerID : -1;
            victim = GetComponent<Player>();
            
            burnEndTime = Time.time + duration;
            // Starting the tick clock now puts the first damage one interval after Apply.
            lastDamageTime = Time.time;
            isActive = true;
            burnDamagePerTick = damagePerTick;
            
            BurnEffectManager.Register(this);
            CreateParticles();
        }

        public void RefreshDuration(float duration = BURN_DURATION, float damagePerTick = 0.025f)
        {
            // lastDamageTime is not reset here, so a refresh keeps the current once-per-second
            // tick rhythm.
            burnEndTime = Time.time + duration;
            burnDamagePerTick = damagePerTick;
            
            if (particlesObj != null && !particlesObj.activeSelf)
                particlesObj.SetActive(true);
            
            if (fireParticles != null && !fireParticles.isPlaying)
                fireParticles.Play();
        }
        
        public void StopBurn()
        {
            isActive = false;
            StopParticles();
        }
        
        private void CreateParticles()
        {
            if (particlesObj != null) return;
            
            particlesObj = new GameObject("BurnParticles");
            particlesObj.transform.SetParent(transform);
            particlesObj.transform.localPosition = Vector3.zero;
            
            fireParticles = particlesObj.AddComponent<ParticleSystem>();
            var main = fireParticles.main;
            
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.2f, 2.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.18f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.4f, 0f, 1f),
                new Color(1f, 0.8f, 0.1f, 1f)
            );
            // World simulation space leaves emitted particles behind as the player moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 40;
            // Negative gravity makes the flames rise.
            main.gravityModifier = -0.5f;
            main.loop = true;
            
            var emission = fireParticles.emission;
            emission.rateOverTime = 20f;
            
            var shape = fireParticles.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.25f;
            
            var colorOverLifetime = fireParticles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] { 
                    new(new Color(1f, 0.9f, 0.2f), 0f), 
                    new(new Color(1f, 0.4f, 0f), 0.4f),
                    new(new Color(0.5f, 0.1f, 0f), 1f)
                },
                new GradientAlphaKey[] { 
                    new(1f, 0f), 
                    new(0.7f, 0.5f),
                    new(0f, 1f)
                }
            );
            colorOverLifetime.color = gradient;
            
            var sizeOverLifetime = fireParticles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0f, 0.3f);
            curve.AddKey(0.4f, 1f);
            curve.AddKey(1f, 0f);
            // Particle size grows from 30% to full size at 40% of its life, then shrinks to zero.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, curve);
            
            var renderer = particlesObj.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront"; 
            renderer.sortingOrder = 50;

            // A new material is created for each burn's renderer.
            renderer.material = new Material(Shader.Find("Sprites/Default"));
            
            fireParticles.Play();
        }
        
        private void StopParticles()
        {
            if (fireParticles != null)
                fireParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        private void Update()
        {
            if (!isActive) return;

            // Outside a battle nothing happens, but Time.time keeps running, so burnEndTime can
            // pass during the pause.
            if (GameManager.instance == null || !GameManager.instance.battleOngoing)
                return;

            if (victim == null || victim.data == null || victim.data.dead)
            {
                Destroy(this);
                return;
            }

            // If the owner is dead or gone, the code looks them up again by ID. The burn ends if
            // no living owner is found.
            if (owner == null || owner.data == null || owner.data.dead)
            {
                owner = FindPlayerByID(ownerID);
                if (owner == null || owner.data == null || owner.data.dead)
                {
                    Destroy(this);
                    return;
                }
            }
            
            // Damage is checked before expiry. With the 2-second default, ticks land at +1s and
            // +2s, and the +2s tick usually fires in the same frame that destroys the burn.
            if (Time.time >= lastDamageTime + BURN_DAMAGE_INTERVAL)
            {
                DealBurnDamage();
                lastDamageTime = Time.time;
            }
            
            if (Time.time >= burnEndTime)
            {
                Destroy(this);
            }
        }
        
        private void DealBurnDamage()
        {
            if (victim == null || victim.data == null || victim.data.dead) return;
            if (owner == null || owner.data == null || owner.data.dead) return;
            // Only the owner's client issues the damage call, so each tick is applied once rather
            // than once per client.
            if (!owner.data.view.IsMine) return;
            
            // For example, maxHealth 100 at 0.025 gives 2.5 damage per tick, passed as the length
            // of an upward vector.
            float damageAmount = victim.data.maxHealth * burnDamagePerTick;
            victim.data.healthHandler.CallTakeDamage(
                Vector2.up * damageAmount,
                victim.transform.position,
                null,
                owner
            );
        }
        
        private Player FindPlayerByID(int playerID)
        {
            if (playerID < 0) return null;
            foreach (var p in PlayerManager.instance.players)
            {
                if (p != null && p.playerID == playerID) return p;
            }
            return null;
        }
        
        private void OnDestroy()
        {
            StopParticles();
            if (particlesObj != null)
            {
                // The particle object is detached so it outlives this component, and it is
                // destroyed 0.8 seconds later.
                particlesObj.transform.SetParent(null);
                Destroy(particlesObj, 0.8f);
                particlesObj = null;
            }
            BurnEffectManager.Unregister(this);
        }
    }
}
