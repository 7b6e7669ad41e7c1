/*
 * Keeps a timed debuff on a player object. While it is active, it zeroes the HealthHandler's
 * regeneration, multiplies the held gun's attackSpeed by 4/3 and shows a SkadiRegenBlockVisual.
 * Apply starts or extends the timer. Update then re-applies both effects every frame and reports
 * the time left to the visual, until expiry, death or a missing component calls Clear. The taken
 * regeneration and the applied gun modifier are kept in fields, so the restore methods undo
 * exactly what was taken. Game-mode hooks and the revive action also run Clear, which removes the
 * component; OnDestroy unregisters those callbacks.
 */
using ModdingUtils.MonoBehaviours;
using System;
using System.Collections;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class SkadiRegenBlockEffect : MonoBehaviour
    {
        private Player player;
        private CharacterData data;
        private HealthHandler healthHandler;
        /// <summary>
        /// Gun the modifier was applied to, so it can be removed from that same object even after
        /// the player's weapon changes.
        /// </summary>
        private Gun slowedGun;
        private ModdingUtils.Extensions.GunStatModifier attackSpeedModifier;
        private SkadiRegenBlockVisual visual;
        /// <summary>
        /// Time.time at which the effect ends; 0 means inactive, and Update does nothing in that
        /// state.
        /// </summary>
        private float expiresAt;
        /// <summary>
        /// Regeneration taken from the HealthHandler and owed back; 0 means nothing is held.
        /// </summary>
        private float suppressedRegen;
        private bool attackSpeedSlowApplied;

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            healthHandler = GetComponent<HealthHandler>();

            // Every round and game boundary clears the effect, so neither the suppression nor the
            // gun modifier carries over.
            GameModeManager.AddHook(GameModeHooks.HookPointStart, ClearOnHook);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, ClearOnHook);
            GameModeManager.AddHook(GameModeHooks.HookGameStart, ClearOnHook);
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, ClearOnHook);

            if (healthHandler != null)
            {
                // Reviving also ends the effect.
                healthHandler.reviveAction += Clear;
            }
        }

        /// <summary>
        /// Does nothing for a dead or incomplete player. Repeated calls never shorten the timer:
        /// with 1.5 s left, Apply(1) keeps the old end time, while Apply(3) moves it to now + 3.
        /// </summary>
        public void Apply(float duration)
        {
            EnsureReferences();
            if (player == null || data == null || data.dead || healthHandler == null)
            {
                return;
            }

            expiresAt = Mathf.Max(expiresAt, Time.time + duration);
            EnsureVisual();
            visual.PlayPop();
            ApplySuppression();
            ApplyAttackSpeedSlow();
        }

        private void Update()
        {
            EnsureReferences();
            // Nothing to do until Apply has set an end time.
            if (expiresAt <= 0f)
            {
                return;
            }

            if (player == null || data == null || healthHandler == null || data.dead || Time.time >= expiresAt)
            {
                Clear();
                return;
            }

            // Re-applied every frame, so regeneration gained during the effect is also held back
            // and a newly equipped gun also gets the modifier.
            ApplySuppression();
            ApplyAttackSpeedSlow();

            if (visual != null)
            {
                // The time left is divided by 2, so 1 s left shows a half ring, and 2 s or more
                // shows a full ring once the visual clamps the value.
                float remaining = Mathf.Max(0f, expiresAt - Time.time);
                visual.SetProgress(remaining / 2f);
            }
        }

        private void ApplySuppression()
        {
            if (healthHandler == null)
            {
                return;
            }

            // Gives back any held value first and then takes the whole current total, so
            // regeneration added while suppressed is not lost. Example: 5 held and 2 added
            // meanwhile gives 7 restored, then 7 held.
            RestoreSuppression();

            if (healthHandler.regeneration <= 0f)
            {
                return;
            }

            suppressedRegen = healthHandler.regeneration;
            healthHandler.regeneration = 0f;
        }

        private void RestoreSuppression()
        {
            if (healthHandler != null && suppressedRegen > 0f)
            {
                // Added rather than assigned, so changes made to regeneration while it was
                // suppressed survive the restore.
                healthHandler.regeneration += suppressedRegen;
            }

            suppressedRegen = 0f;
        }

        private void ApplyAttackSpeedSlow()
        {
            Gun gun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            if (gun == null)
            {
                RestoreAttackSpeedSlow();
                return;
            }

            // Already applied to this gun; applying again would stack a second multiplier.
            if (attackSpeedSlowApplied && slowedGun == gun)
            {
                return;
            }

            // Removes the modifier from a previous gun before applying it to the current one.
            RestoreAttackSpeedSlow();
            // Multiplies the gun's attackSpeed by 4/3, e.g. 0.3 becomes 0.4.
            attackSpeedModifier = new ModdingUtils.Extensions.GunStatModifier()
            {
                attackSpeed_mult = 4f / 3f,
            };
            attackSpeedModifier.ApplyGunStatModifier(gun);
            slowedGun = gun;
            attackSpeedSlowApplied = true;
        }

        private void RestoreAttackSpeedSlow()
        {
            if (attackSpeedSlowApplied && slowedGun != null && attackSpeedModifier != null)
            {
                attackSpeedModifier.RemoveGunStatModifier(slowedGun, true);
            }

            attackSpeedModifier = null;
            slowedGun = null;
            attackSpeedSlowApplied = false;
        }

        /// <summary>
        /// Fills any still-null reference from this GameObject; runs at the start of Apply and of
        /// every Update.
        /// </summary>
        private void EnsureReferences()
        {
            if (player == null)
            {
                player = GetComponent<Player>();
            }

            if (data == null)
            {
                data = GetComponent<CharacterData>();
            }

            if (healthHandler == null)
            {
                healthHandler = GetComponent<HealthHandler>();
            }
        }

        private void EnsureVisual()
        {
            if (visual != null)
            {
                return;
            }

            // Created on the first Apply and reused by later calls until Clear, OnDisable or
            // OnDestroy destroys it.
            GameObject visualObject = new GameObject("SkadiRegenBlockVisual");
            visualObject.transform.SetParent(transform, false);
            visual = visualObject.AddComponent<SkadiRegenBlockVisual>();
            visual.Initialize(player);
        }

        /// <summary>
        /// Hook callbacks return IEnumerator; this one clears at once and finishes without waiting.
        /// </summary>
        private IEnumerator ClearOnHook(IGameModeHandler gm)
        {
            Clear();
            yield break;
        }

        private void Clear()
        {
            expiresAt = 0f;
            RestoreSuppression();
            RestoreAttackSpeedSlow();

            if (visual != null)
            {
                UnityEngine.Object.Destroy(visual.gameObject);
                visual = null;
            }

            // Unity's overloaded null check, which is true once this component has been destroyed.
            if (this != null)
            {
                // Destroying the component leads to OnDestroy, which unregisters the hooks and the
                // revive action.
                Destroy(this);
            }
        }

        /// <summary>
        /// Undoes both effects and removes the visual, but keeps the component and its
        /// registrations.
        /// </summary>
        private void OnDisable()
        {
            expiresAt = 0f;
            RestoreSuppression();
            RestoreAttackSpeedSlow();

            if (visual != null)
            {
                UnityEngine.Object.Destroy(visual.gameObject);
                visual = null;
            }
        }

        private void OnDestroy()
        {
            // Both restore methods do nothing when nothing is held, so running them again after
            // Clear or OnDisable changes nothing.
            RestoreSuppression();
            RestoreAttackSpeedSlow();

            GameModeManager.RemoveHook(GameModeHooks.HookPointStart, ClearOnHook);
            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, ClearOnHook);
            GameModeManager.RemoveHook(GameModeHooks.HookGameStart, ClearOnHook);
            GameModeManager.RemoveHook(GameModeHooks.HookGameEnd, ClearOnHook);

            if (healthHandler != null)
            {
                healthHandler.reviveAction -= Clear;
            }

            if (visual != null)
            {
                // The field is left as is because the component itself is going away.
                UnityEngine.Object.Destroy(visual.gameObject);
            }
        }
    }
}
