/*
 * Turns a block into a one-shot teleport charge and manages the charge's visuals and cleanup. A
 * block of any trigger type except ShieldCharge, Echo or Empower sets IsCharged and adds
 * BulletTeleporterSpeedEffect, which doubles projectile speed and removes bounces for as long as
 * the charge lasts. The next projectile reported by the gun consumes the charge and gets a
 * TeleportBulletMarker carrying the player's ID. Update compares IsCharged with isOn so that
 * particles, sound and the player tint start and stop only when the charge state changes.
 * PerformTeleport moves the player and spawns visuals that are tracked so they can be destroyed on
 * death, revive, point end or destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using ModdingUtils.MonoBehaviours;
using ModdingUtils.Extensions;
using HarmonyLib;
using DalbeVel;
using Photon.Pun;
using Sonigon;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Bullet Teleporter Mono - blocking charges the next shot as a teleport bullet
    /// </summary>
    public class BulletTeleporterMono : MonoBehaviour
    {
        /// <summary>
        /// Set by OnBlock and cleared by OnShoot or ResetState; BulletTeleporterSpeedEffect polls
        /// it to decide when to remove itself.
        /// </summary>
        public bool IsCharged { get; private set; } = false;
        /// <summary>
        /// Records whether the charge visuals are currently running, so Update starts or stops them
        /// once per state change instead of every frame.
        /// </summary>
        private bool isOn = false;
        private Player player;
        private CharacterData data;
        private Block block;
        private Gun gun;

        /// <summary>
        /// Particles are cloned from the Empower prefab; if Start returns early, parts stays null,
        /// which is why every loop over it checks for null.
        /// </summary>
        private Transform particleTransform;
        private ParticleSystem[] parts;

        // Sounds
        private SoundEvent soundSpawn;
        /// <summary>
        /// Stays null when the Empower components are missing; both play sites check before use.
        /// </summary>
        private SoundEvent soundShoot;

        // Colors
        private static readonly Color teleportColor = new Color(0.4f, 0.85f, 1f, 1f);
        private static readonly Color teleportColorBright = new Color(0.4f, 0.85f, 1f, 1f);

        // Callbacks
        private Action<BlockTrigger.BlockTriggerType> blockAction;
        private Action<GameObject> shootAction;

        /// <summary>
        /// At most one tint component is kept; it is added when the charge starts and destroyed on
        /// stop, reset or destroy.
        /// </summary>
        private ReversibleColorEffect colorEffect;
        /// <summary>
        /// Spawned teleport visuals are kept here so ResetState and OnDestroy can remove the ones
        /// still alive.
        /// </summary>
        private readonly List<GameObject> activeTeleportVisuals = new List<GameObject>();

        private static Material ghostMaterial;

        private void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            block = GetComponent<Block>();
            gun = data.weaponHandler.gun;

            // Load Empower resources
            var prefab = (GameObject)Resources.Load("0 cards/Empower");
            // Returning here skips the block and shoot subscriptions, so the component never gains
            // a charge if the prefab fails to load.
            if (prefab == null) 
            {
                DalbeVel.LogError("[BulletTeleporter] Failed to load Empower prefab!");
                return;
            }
            var emp = prefab.GetComponent<CharacterStatModifiers>().AddObjectToPlayer;
            if (emp == null)
            {
                DalbeVel.LogError("[BulletTeleporter] AddObjectToPlayer is null!");
                return;
            }

            // Get sounds
            var empowerC = emp.GetComponent<Empower>();
            if (empowerC != null)
            {
                soundSpawn = empowerC.soundEmpowerSpawn;

                var bulletFX = empowerC.addObjectToBullet;
                if (bulletFX != null)
                {
                    var startSound = bulletFX.GetComponent<SoundImplementation.SoundUnityEventPlayer>();
                    if (startSound != null)
                    {
                        soundShoot = startSound.soundStart;
                    }
                }
            }

            // Instantiate particle visual
            if (emp.transform.childCount > 0)
            {
                var originalFX = emp.transform.GetChild(0).gameObject;
                // The clone is parented to the player, not the gun, so Update has to copy the
                // gun's pose onto it each frame.
                particleTransform = UnityEngine.Object.Instantiate(originalFX, transform).transform;
                parts = particleTransform.GetComponentsInChildren<ParticleSystem>();
                foreach (var p in parts)
                {
                    if (p != null)
                    {
                        var main = p.main;
                        // main is a struct proxy, but setting startColor through it still writes
                        // to the particle system.
                        main.startColor = teleportColor; // change color to blue
                    }
                }
            }
            else
            {
                DalbeVel.LogError("[BulletTeleporter] No particle child found in Empower prefab!");
                // An empty array lets the start and stop loops run zero times.
                parts = new ParticleSystem[0];
            }

            // Block callback
            blockAction = OnBlock;
            block.BlockAction += blockAction;

            // Shoot callback
            shootAction = OnShoot;
            gun.ShootPojectileAction += shootAction;

            // Ghost material
            if (ghostMaterial == null)
            {
                ghostMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            // Hooks
            GameModeManager.AddHook("PointEnd", OnPointEnd);

            // Handle revive event to clear particles
            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            ResetState();
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        /// <summary>
        /// Reset state
        /// </summary>
        private void ResetState()
        {
            IsCharged = false;
            isOn = false;

            // Remove speed modifier
            var speedEffect = GetComponent<BulletTeleporterSpeedEffect>();
            // Destroying the effect directly triggers its OnOnDestroy, which clears the stat
            // modifiers it applied.
            if (speedEffect != null) UnityEngine.Object.Destroy(speedEffect);

            // Stop all particles forcibly
            if (parts != null)
            {
                foreach (var p in parts)
                {
                    if (p != null)
                    {
                        p.Stop();
                    }
                }
            }

            // Remove color
            if (colorEffect != null)
            {
                colorEffect.Destroy();
                colorEffect = null;
            }

            ClearTeleportVisuals();
        }

        private void ClearTeleportVisuals()
        {
            // Iterating backwards keeps RemoveAt from shifting entries that have not been visited
            // yet.
            for (int i = activeTeleportVisuals.Count - 1; i >= 0; i--)
            {
                GameObject visual = activeTeleportVisuals[i];
                activeTeleportVisuals.RemoveAt(i);
                if (visual != null)
                {
                    UnityEngine.Object.Destroy(visual);
                }
            }
        }

        private void RegisterTeleportVisual(GameObject visual)
        {
            if (visual == null) return;
            // Destroyed objects compare equal to null in Unity; pruning them first stops the list
            // from growing across many teleports.
            activeTeleportVisuals.RemoveAll(item => item == null);
            activeTeleportVisuals.Add(visual);
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Any trigger type not listed here charges. Blocking again while charged only keeps
            // the charge, and the speed effect is added once.
            if (triggerType == BlockTrigger.BlockTriggerType.ShieldCharge || triggerType == BlockTrigger.BlockTriggerType.Echo || triggerType == BlockTrigger.BlockTriggerType.Empower) return;
            if (data == null || data.dead) return;

            // Charge state
            IsCharged = true;

            // Speed modifier
            if (player.gameObject.GetComponent<BulletTeleporterSpeedEffect>() == null)
                player.gameObject.AddComponent<BulletTeleporterSpeedEffect>();
        }

        private void OnShoot(GameObject projectile)
        {
            // One projectile per charge: the first projectile after charging clears IsCharged, so
            // any later ones return here.
            if (!IsCharged) return;
            if (projectile == null) return;

            // Consume charge, record bullet as teleport bullet
            IsCharged = false;

            // Reuses an existing marker instead of adding a second one.
            TeleportBulletMarker marker = projectile.GetComponent<TeleportBulletMarker>();
            if (marker == null)
            {
                marker = projectile.AddComponent<TeleportBulletMarker>();
            }
            marker.Initialize(player.playerID);

            // Play shoot sound
            if (soundShoot != null)
            {
                SoundManager.Instance.PlayAtPosition(soundShoot, SoundManager.Instance.GetTransform(), transform);
            }
        }

        private void Update()
        {
            if (player == null || data == null) return;
            // ResetState runs every frame while the player is dead, which keeps visuals and the
            // speed effect cleared until revive.
            if (data.dead)
            {
                ResetState();
                return;
            }

            // Particle transform sync while charged
            if (IsCharged && particleTransform != null && gun != null)
            {
                // Keeps the particles on the gun while charged.
                particleTransform.position = data.weaponHandler.gun.transform.position;
                particleTransform.rotation = data.weaponHandler.gun.transform.rotation;
            }

            // Charge state
            if (IsCharged)
            {
                // Start branch: runs only on the frame the charge begins.
                if (!isOn)
                {
                    // Start charge effect
                    if (soundSpawn != null)
                    {
                        SoundManager.Instance.PlayAtPosition(soundSpawn, SoundManager.Instance.GetTransform(), transform);
                    }

                    if (parts != null)
                    {
                        foreach (var p in parts)
                        {
                            if (p != null)
                            {
                                p.Play();
                            }
                        }
                    }

                    if (colorEffect == null)
                    {
                        colorEffect = player.gameObject.AddComponent<ReversibleColorEffect>();
                        colorEffect.SetColor(teleportColor);
                        // An effectively unlimited life count keeps the tint on until it is
                        // destroyed explicitly.
                        colorEffect.SetLivesToEffect(int.MaxValue);
                    }

                    isOn = true;
                }
            }
            else
            {
                // Stop charge effect
                if (isOn)
                {
                    // Stop branch: runs once after the charge is consumed or lost.
                    if (parts != null)
                    {
                        foreach (var p in parts)
                        {
                            if (p != null)
                            {
                                p.Stop();
                            }
                        }
                    }

                    if (colorEffect != null)
                    {
                        colorEffect.Destroy();
                        colorEffect = null;
                    }

                    isOn = false;
                }
            }
        }

        /// <summary>
        /// Execute teleport
        /// </summary>
        public void PerformTeleport(Vector3 targetPosition)
        {
            if (data == null || data.dead) return;

            // Captured before the move so the ghost and the path line start at the departure
            // point.
            Vector3 originPos = transform.position;

            // Prevent wall climb
            PlayerCollision pc = GetComponent<PlayerCollision>();
            if (pc != null)
            {
                // A short window of ignored wall contacts right after arriving.
                pc.IgnoreWallForFrames(5); // provide short ignore window
            }

            // Teleport
            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // Clearing the velocity means the player arrives without carrying momentum from
                // before the jump.
                rb.velocity = Vector2.zero;
            }
            this.transform.position = targetPosition;

            // Ghost effect at origin + path line
            TeleportPlayerGhostEffect.Create(player, originPos);
            // The path line is registered for cleanup; its colour and width follow the player's
            // scale.
            RegisterTeleportVisual(TeleportPathEffect.Create(originPos, targetPosition, teleportColorBright, transform.localScale.x, 0.45f, player));

            // Spawn arrival effect
            SpawnArrivalEffect(targetPosition);
        }

        /// <summary>
        /// Spawn ghost effect at the given position
        /// </summary>
        private void SpawnGhostEffect(Vector3 position)
        {
            SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
            // No ghost is spawned when the player has no child sprite to copy.
            if (sr == null) return;

            Color teamColor = PlayerSkinBank.GetPlayerSkinColors(player.playerID).color;

            GameObject ghostObj = new GameObject("TeleportGhost");
            TeleportGhostEffect runner = ghostObj.AddComponent<TeleportGhostEffect>();
            runner.Run(position, transform.localScale, sr, ghostMaterial, teamColor);
            RegisterTeleportVisual(ghostObj);
        }

        /// <summary>
        /// Spawn wave effect at arrival (via TeleportWaveEffect)
        /// </summary>
        private void SpawnArrivalEffect(Vector3 position)
        {
            GameObject waveObj = new GameObject("TeleportWave");
            waveObj.transform.position = position;
            TeleportWaveEffect wave = waveObj.AddComponent<TeleportWaveEffect>();
            wave.color = teleportColorBright;
            // The ring scales with the player, so a scale of 1.5 gives a radius of 3.
            wave.maxRadius = 2f * transform.localScale.x;
            RegisterTeleportVisual(waveObj);
        }

        private void OnDestroy()
        {
            // Cleanup
            if (block != null && blockAction != null)
            {
                block.BlockAction -= blockAction;
            }
            if (gun != null && shootAction != null)
            {
                gun.ShootPojectileAction -= shootAction;
            }

            // Must match the hook added in Start, or the coroutine would keep running on a
            // destroyed component.
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);

            // Remove revive subscription
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            // Remove color
            if (colorEffect != null)
            {
                colorEffect.Destroy();
                colorEffect = null;
            }

            // Removes visuals that are still playing so they do not outlive the player.
            ClearTeleportVisuals();

            // Destroy particle visual
            if (particleTransform != null)
            {
                UnityEngine.Object.Destroy(particleTransform.gameObject);
            }
        }
    }

    /// <summary>
    /// Bullet Teleporter speed modifier effect
    /// </summary>
    public class BulletTeleporterSpeedEffect : ReversibleEffect
    {
        private BulletTeleporterMono mono;

        public override void OnAwake()
        {
            // The effect is not limited by lives; it ends only when OnUpdate destroys it.
            this.SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            // Automatic application is turned off so the modifiers below are applied once,
            // explicitly, after they are set.
            applyImmediately = false;
            mono = GetComponent<BulletTeleporterMono>();

            // Projectile speed is doubled. A bounce multiplier of 0 plus an addition of 0 removes
            // all bounces while charged.
            gunStatModifier.projectileSpeed_mult = 2f;
            gunStatModifier.reflects_mult = 0;
            gunStatModifier.reflects_add = 0;

            base.ApplyModifiers();
        }

        public override void OnUpdate()
        {
            // If mono gone or charge lost, remove effect
            if (mono == null || !mono.IsCharged)
            {
                // The modifiers are cleared before Destroy, so stats return to normal as soon as
                // the charge is used or the component is gone.
                if (modifiersActive) ClearModifiers(true);
                Destroy(this);
            }
        }

        public override void OnOnDestroy()
        {
            // The modifiersActive check prevents clearing twice when OnUpdate has already cleared
            // them.
            if (modifiersActive) ClearModifiers(true);
        }
    }
}
