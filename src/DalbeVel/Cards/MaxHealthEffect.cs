/*
 * Grants gun and ammo multipliers plus a faint white ColorEffect tint while the player is playing
 * and at full health. The stack count is recomputed on every read by counting cards whose cardName
 * equals FragileStrengthCard.CardName, so adding or removing copies needs no bookkeeping. OnUpdate
 * checks, in order, for stacks, then playing state, then health, and applies or clears modifiers
 * and tint only on changes. A BattleStart hook and OnOnDisable also clear both. Any damage that
 * leaves health below full removes the bonus until health is full again.
 */
using System.Collections;
using System.Collections.Generic;
using ModdingUtils.MonoBehaviours;
using Photon.Pun;
using UnboundLib.GameModes;
using UnityEngine;
using System.Linq;

namespace DalbeVel.Cards
{
    public class MaxHealthEffect : ReversibleEffect
    {
        /// <summary>
        /// White at 0.3 alpha, so the tint is a faint highlight.
        /// </summary>
        private readonly Color effectColor = new Color(1f, 1f, 1f, 0.3f);

        // Count stacks from player's current cards
        private int CurrentStacks
        {
            // A linear scan on every read; null lists or players give 0, and each matching copy
            // counts once, so duplicates stack.
            get
            {
                if (player == null || player.data == null || player.data.currentCards == null) return 0;
                int count = 0;
                var cards = player.data.currentCards;
                for (int i = 0; i < cards.Count; i++)
                {
                    if (cards[i] != null && cards[i].cardName == FragileStrengthCard.CardName) count++;
                }
                return count;
            }
        }

        public override void OnAwake()
        {
            base.SetLivesToEffect(int.MaxValue);
            // The BattleStart hook clears modifiers and tint so each battle starts unapplied;
            // OnUpdate then re-applies them if the player qualifies.
            GameModeManager.AddHook("BattleStart", OnBattleStart);
        }

        private IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            if (this.modifiersActive) this.ClearModifiers(true);
            if (visualActive)
            {
                RemoveColorEffect();
                visualActive = false;
            }
            yield break;
        }

        public override void OnStart()
        {
            // Modifiers stay off until OnUpdate sees full health.
            applyImmediately = false;
            visualActive = false;
        }

        bool visualActive = false;
        private ColorEffect colorEffect;

        public override void OnUpdate()
        {
            if (data == null) return;

            // If no stacks, reset everything
            if (CurrentStacks <= 0)
            {
                if (modifiersActive) ClearModifiers(true);
                if (visualActive)
                {
                    RemoveColorEffect();
                    visualActive = false;
                }
                return;
            }

            // During loading / not playing yet: reset modifiers and visual
            if (!player.data.isPlaying)
            {
                if (modifiersActive) ClearModifiers(true);
                if (visualActive)
                {
                    RemoveColorEffect();
                    visualActive = false;
                }
                return;
            }

            bool healthIsFull = HealthIsFull();

            if (healthIsFull)
            {
                // At full HP - apply bonuses and visual
                if (!modifiersActive)
                {
                    // Setup runs only on activation, so a stack change while active applies after
                    // the next clear and reapply.
                    SetupModifiers();
                    ApplyModifiers();
                }
                if (!visualActive)
                {
                    ApplyColorEffect();
                    visualActive = true;
                }
            }
            else
            {
                // Below full HP - remove bonuses and visual
                if (modifiersActive) ClearModifiers(true);
                if (visualActive)
                {
                    RemoveColorEffect();
                    visualActive = false;
                }
            }
        }

        private void SetupModifiers()
        {
            int stacks = CurrentStacks;
            if (stacks <= 0) return;

            gunStatModifier.damage_mult = 1f + 0.75f * stacks;
            // A reciprocal rather than a product: one stack gives 1/1.5 (about 0.667), two give
            // 0.5.
            gunStatModifier.attackSpeed_mult = 1f / (1f + 0.5f * stacks);
            gunStatModifier.projectileSpeed_mult = 1f + 0.75f * stacks;
            // Max ammo scales by one per stack: one copy doubles it, two triple it.
            gunAmmoStatModifier.maxAmmo_mult = 1 + stacks;
        }

        private bool HealthIsFull()
        {
            if (data == null) return false;
            // The 0.999 tolerance counts a tiny float shortfall as full; with maxHealth 100, any
            // health of 99.9 or more qualifies.
            return data.health >= data.maxHealth * 0.999f;
        }

        private void ApplyColorEffect()
        {
            if (colorEffect == null)
            {
                // The ColorEffect is added once and kept until RemoveColorEffect destroys it.
                colorEffect = player.gameObject.AddComponent<ColorEffect>();
                colorEffect.SetColor(effectColor);
            }
        }

        private void RemoveColorEffect()
        {
            if (colorEffect != null)
            {
                // Nulling the field lets ApplyColorEffect add a fresh ColorEffect the next time
                // full health returns.
                Destroy(colorEffect);
                colorEffect = null;
            }
        }

        public override void OnOnDisable()
        {
            // Disabling drops both modifiers and tint; OnUpdate restores them after re-enable if
            // the conditions still hold.
            if (modifiersActive) ClearModifiers(true);
            RemoveColorEffect();
            visualActive = false;
        }

        public override void OnOnDestroy()
        {
            RemoveColorEffect();
            // Unregisters the BattleStart hook added in OnAwake.
            GameModeManager.RemoveHook("BattleStart", OnBattleStart);
        }
    }
}
