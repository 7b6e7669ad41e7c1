/*
 * Gives a player a charge that a block grants and the next shot spends, turning that shot into a
 * swap bullet. Start finds the player's components and borrows sounds and a particle prefab from
 * the Empower card resource. It then subscribes to block, shoot, round hooks and revive. OnBlock
 * sets IsCharged and adds the projectile speed effect. Update shows particles, a sound and a body
 * tint once per charge, tracked by isOn. OnShoot clears the charge and attaches SwapBulletMarker
 * to the projectile. ResetState drops the charge and visuals at point end, at battle start, on
 * revive and on death.
 */
using System;
using System.Collections;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using Photon.Pun;
using ModdingUtils.MonoBehaviours;
using Sonigon;

namespace DalbeVel.Effects
{
    public class SwapStrikeMono : MonoBehaviour
    {
        private Player player;
        private CharacterData data;
        private Block block;
        private Gun gun;

        private Transform particleTransform;
        private ParticleSystem[] parts;
        private SoundEvent soundSpawn;
        private SoundEvent soundShoot;

        /// <summary>
        /// The delegates are kept in fields, so OnDestroy unsubscribes the same instances that
        /// Start added.
        /// </summary>
        private Action<BlockTrigger.BlockTriggerType> blockAction;
        private Action<GameObject> shootAction;

        /// <summary>
        /// Read by SwapStrikeSpeedEffect, which removes itself once this turns false.
        /// </summary>
        public bool IsCharged { get; private set; } = false;
        /// <summary>
        /// Tracks whether the charged visuals are showing, so Update starts and stops them once per
        /// change rather than every frame.
        /// </summary>
        private bool isOn = false;

        private static readonly Color swapColor = new Color(1f, 0.54f, 0.12f, 1f);

        private ReversibleColorEffect colorEffect;

        private void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            block = GetComponent<Block>();
            gun = data.weaponHandler.gun;

            // When Empower parts are missing, the matching sound or particle fields stay null, and
            // their uses below check for that.
            var empoverCard = Resources.Load("0 cards/Empower") as GameObject;
            if (empoverCard != null)
            {
                var empowerObject = empoverCard.GetComponent<CharacterStatModifiers>().AddObjectToPlayer;
                if (empowerObject != null)
                {
                    var empower = empowerObject.GetComponent<Empower>();
                    if (empower != null)
                    {
                        soundSpawn = empower.soundEmpowerSpawn;
                        var bulletObj = empower.addObjectToBullet;
                        if (bulletObj != null)
                        {
                            var soundPlayer = bulletObj.GetComponent<SoundImplementation.SoundUnityEventPlayer>();
                            if (soundPlayer != null) soundShoot = soundPlayer.soundStart;
                        }
                    }

                    if (empowerObject.transform.childCount > 0)
                    {
                        var particleTemplate = empowerObject.transform.GetChild(0).gameObject;
                        // The template's first child is cloned under this player and its particle
                        // systems are recolored. OnDestroy destroys the clone.
                        particleTransform = Instantiate(particleTemplate, transform).transform;
                        parts = particleTransform.GetComponentsInChildren<ParticleSystem>();

                        foreach (var p in parts)
                        {
                            if (p != null)
                            {
                                var main = p.main;
                                main.startColor = swapColor;
                            }
                        }
                    }
                }
            }

            // An empty array keeps parts non-null when no particle template was found.
            if (parts == null) parts = new ParticleSystem[0];

            blockAction = OnBlock;
            block.BlockAction += blockAction;

            shootAction = OnShoot;
            gun.ShootPojectileAction += shootAction;

            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
            if (data.healthHandler != null) data.healthHandler.reviveAction += OnRevive;
        }

        private void OnRevive() => ResetState();

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private void ResetState()
        {
            IsCharged = false;
            isOn = false;

            // Removing SwapStrikeSpeedEffect here ends the projectile speed bonus at once, without
            // waiting for the effect's own check.
            var speedEffect = GetComponent<SwapStrikeSpeedEffect>();
            if (speedEffect != null) Destroy(speedEffect);

            if (parts != null)
            {
                foreach (var p in parts) if (p != null) p.Stop();
            }

            if (colorEffect != null)
            {
                colorEffect.Destroy();
                colorEffect = null;
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Echo, Wall and ShieldCharge triggers are ignored; any other block trigger type
            // charges.
            if (triggerType == BlockTrigger.BlockTriggerType.Echo
                || triggerType == BlockTrigger.BlockTriggerType.Wall
                || triggerType == BlockTrigger.BlockTriggerType.ShieldCharge) return;

            if (data == null || data.dead) return;

            IsCharged = true;

            // Added only if absent, so repeated blocks while charged keep a single double-speed
            // modifier.
            if (player.gameObject.GetComponent<SwapStrikeSpeedEffect>() == null)
                player.gameObject.AddComponent<SwapStrikeSpeedEffect>();
        }

        private void OnShoot(GameObject projectile)
        {
            if (!IsCharged) return;
            if (projectile == null) return;
            if (data == null || data.dead) return;

            // Cleared first, so any later shot finds no charge and returns early.
            IsCharged = false;

            // An existing marker is reused; Initialize resets its swap flag and sets the owner ID.
            var marker = projectile.GetComponent<SwapBulletMarker>();
            if (marker == null)
                marker = projectile.AddComponent<SwapBulletMarker>();

            marker.Initialize(player.playerID);

            if (soundShoot != null) SoundManager.Instance.PlayAtPosition(soundShoot, SoundManager.Instance.GetTransform(), transform);
        }

        private void Update()
        {
            if (player == null || data == null) return;

            if (data.dead)
            {
                // A dead player is reset only while the visuals are on. ResetState also clears the
                // charge and the speed effect.
                if (isOn) ResetState();
                return;
            }

            if (IsCharged)
            {
                // While charged, the cloned particles follow the gun's position and rotation every
                // frame.
                if (particleTransform != null && gun != null)
                {
                    particleTransform.position = data.weaponHandler.gun.transform.position;
                    particleTransform.rotation = data.weaponHandler.gun.transform.rotation;
                }

                if (!isOn)
                {
                    if (soundSpawn != null) SoundManager.Instance.PlayAtPosition(soundSpawn, SoundManager.Instance.GetTransform(), transform);
                    if (parts != null) foreach (var p in parts) if (p != null) p.Play();

                    if (colorEffect == null)
                    {
                        colorEffect = player.gameObject.AddComponent<ReversibleColorEffect>();
                        colorEffect.SetColor(swapColor);
                        colorEffect.SetLivesToEffect(1);
                    }

                    isOn = true;
                }
            }
            else
            {
                // Once the charge is spent, only the visuals are turned off here; the speed effect
                // removes itself.
                if (isOn)
                {
                    if (parts != null) foreach (var p in parts) if (p != null) p.Stop();

                    if (colorEffect != null)
                    {
                        colorEffect.Destroy();
                        colorEffect = null;
                    }

                    isOn = false;
                }
            }
        }

        private void OnDestroy()
        {
            if (block != null && blockAction != null) block.BlockAction -= blockAction;
            if (gun != null && shootAction != null) gun.ShootPojectileAction -= shootAction;

            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, OnPointEnd);
            GameModeManager.RemoveHook(GameModeHooks.HookBattleStart, OnBattleStart);

            // Unsubscribes from revive as well, so a destroyed component is not called back.
            if (data != null && data.healthHandler != null) data.healthHandler.reviveAction -= OnRevive;

            if (colorEffect != null)
            {
                colorEffect.Destroy();
                colorEffect = null;
            }

            if (particleTransform != null) Destroy(particleTransform.gameObject);
        }
    }
}
