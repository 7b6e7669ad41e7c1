/*
 * Turns counters on a PainFuelMono component into stat changes through ModdingUtils reversible
 * effects. PainFuelEffect applies a fixed bundle of boosts while the mono's speedBoostActive flag
 * is on, scaled by several essence stack counts. It also adds Zen regeneration directly to
 * HealthHandler. Each other class scales one stat by its own stack count times the shared
 * pressureHitCount, up to a cap. All of them set modifiers only from OnUpdate and cache the last
 * input, so ApplyModifiers runs only when that input changes. Each clears its active modifiers
 * before applying a new set, so the new set replaces the old one.
 */
using UnityEngine;
using ModdingUtils.MonoBehaviours;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Эффект Pain Fuel - бонусы от стаков эссенций, пока активен буст
    /// </summary>
    public class PainFuelEffect : ReversibleEffect
    {
        /// <summary>
        /// Both are fetched from the same GameObject in OnStart; OnUpdate treats a missing mono as
        /// inactive, and regen changes are skipped without a HealthHandler.
        /// </summary>
        private PainFuelMono mono;
        private HealthHandler healthHandler;

        /// <summary>
        /// Stack counts the current modifiers were built from; -1 means nothing was applied and
        /// forces a rebuild on the next active frame.
        /// </summary>
        private int lastFuryStacks = -1;
        private int lastHasteStacks = -1;
        private int lastSurgeStacks = -1;
        private int lastZenStacks = -1;
        private int lastBloodrushStacks = -1;
        private int lastTempoStacks = -1;
        private int lastAegisStacks = -1;
        private int lastRushStacks = -1;
        /// <summary>
        /// Regeneration this effect has added to HealthHandler, kept so exactly that amount can be
        /// taken back.
        /// </summary>
        private float appliedRegen = 0f;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            // Nothing is applied at start; modifiers appear only once OnUpdate fills in the fields
            // and calls ApplyModifiers.
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
            healthHandler = GetComponent<HealthHandler>();
        }

        private void ApplyZenRegen(float newRegen)
        {
            if (healthHandler == null) return;
            // Adds only the difference: going from 2 Zen stacks (20) to 3 (30) adds 10, so this
            // effect's total contribution stays equal to newRegen.
            healthHandler.regeneration += newRegen - appliedRegen;
            appliedRegen = newRegen;
        }

        private void ClearZenRegen()
        {
            // Returns early when nothing was added.
            if (appliedRegen == 0f || healthHandler == null) return;
            healthHandler.regeneration -= appliedRegen;
            appliedRegen = 0f;
        }

        public override void OnOnEnable()
        {
            // Re-enabling starts clean: modifiers and regen are removed and every cached count
            // goes back to -1, so the next active frame rebuilds everything.
            if (modifiersActive) ClearModifiers();
            ClearZenRegen();
            lastFuryStacks = -1;
            lastHasteStacks = -1;
            lastSurgeStacks = -1;
            lastZenStacks = -1;
            lastBloodrushStacks = -1;
            lastTempoStacks = -1;
            lastAegisStacks = -1;
            lastRushStacks = -1;
        }

        public override void OnUpdate()
        {
            // Without the mono or with the boost off, all bonuses are withdrawn and the caches
            // reset, so turning the boost back on reapplies them.
            if (mono == null || !mono.speedBoostActive)
            {
                if (modifiersActive) ClearModifiers();
                ClearZenRegen();
                lastFuryStacks = -1;
                lastHasteStacks = -1;
                lastSurgeStacks = -1;
                lastZenStacks = -1;
                lastBloodrushStacks = -1;
                lastTempoStacks = -1;
                lastAegisStacks = -1;
                lastRushStacks = -1;
                return;
            }

            // !modifiersActive forces a build on the first active frame. Zen is left out here
            // because it is tracked separately below.
            bool stacksChanged = !modifiersActive ||
                lastFuryStacks != mono.furyStacks ||
                lastHasteStacks != mono.hasteStacks ||
                lastSurgeStacks != mono.surgeStacks ||
                lastBloodrushStacks != mono.bloodrushStacks ||
                lastTempoStacks != mono.tempoStacks ||
                lastAegisStacks != mono.aegisStacks ||
                lastRushStacks != mono.rushStacks;

            if (stacksChanged)
            {
                // Clearing first removes the previous set, so ApplyModifiers below replaces it
                // rather than adding to it.
                if (modifiersActive) ClearModifiers();

                // Rush - скорость передвижения
                characterStatModifiersModifier.movementSpeed_mult = 1.25f + (mono.rushStacks > 0 ? 0.25f * mono.rushStacks : 0f);
                // Base values apply even with zero stacks: 1.25 movement and 1.5 damage. With 2
                // Rush stacks movement is 1.75, and with 2 Fury stacks damage is 2.0.
                gunStatModifier.damage_mult = 1.5f + (mono.furyStacks > 0 ? 0.25f * mono.furyStacks : 0f);
                // Haste divides instead of subtracting, for example 3 stacks → 1 / 1.75 ≈ 0.571;
                // with none it stays at 1.
                gunStatModifier.attackSpeed_mult = mono.hasteStacks > 0 ? 1f / (1f + 0.25f * mono.hasteStacks) : 1f;
                // Surge adds 0.5 per stack, so 2 stacks double projectile speed. Bloodrush adds
                // 0.25 life steal per stack.
                gunStatModifier.projectileSpeed_mult = mono.surgeStacks > 0 ? 1f + 0.5f * mono.surgeStacks : 1f;
                characterStatModifiersModifier.lifeSteal_add = mono.bloodrushStacks > 0 ? 0.25f * mono.bloodrushStacks : 0f;
                // Tempo and Aegis each cut their multiplier by 0.25 per stack, floored at 0.2, so
                // 4 or more stacks all give 0.2.
                gunAmmoStatModifier.reloadTimeMultiplier_mult = mono.tempoStacks > 0 ? Mathf.Max(1f - 0.25f * mono.tempoStacks, 0.2f) : 1f;
                blockModifier.cdMultiplier_mult = mono.aegisStacks > 0 ? Mathf.Max(1f - 0.25f * mono.aegisStacks, 0.2f) : 1f;

                ApplyModifiers();

                // Stores the inputs just used, so later frames with the same counts skip the
                // rebuild.
                lastFuryStacks = mono.furyStacks;
                lastHasteStacks = mono.hasteStacks;
                lastSurgeStacks = mono.surgeStacks;
                lastBloodrushStacks = mono.bloodrushStacks;
                lastTempoStacks = mono.tempoStacks;
                lastAegisStacks = mono.aegisStacks;
                lastRushStacks = mono.rushStacks;
            }

            // Zen — прямое применение к HealthHandler.regeneration (ReversibleEffect не поддерживает regeneration_add)
            if (lastZenStacks != mono.zenStacks)
            {
                // 10 regeneration per Zen stack, applied as a change against what was already
                // added, so it still works when the bundle above is not rebuilt.
                ApplyZenRegen(mono.zenStacks > 0 ? 10f * mono.zenStacks : 0f);
                lastZenStacks = mono.zenStacks;
            }
        }

        /// <summary>
        /// Disabling removes everything and resets the caches, matching OnOnEnable.
        /// </summary>
        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            ClearZenRegen();
            lastFuryStacks = -1;
            lastHasteStacks = -1;
            lastSurgeStacks = -1;
            lastZenStacks = -1;
            lastBloodrushStacks = -1;
            lastTempoStacks = -1;
            lastAegisStacks = -1;
            lastRushStacks = -1;
        }

        public override void OnOnDestroy()
        {
            // Only the applied modifiers and regen are withdrawn here; the caches no longer matter
            // once the component is gone.
            if (modifiersActive) ClearModifiers();
            ClearZenRegen();
        }
    }

    /// <summary>
    /// Raises damage by 20% for each pressure hit per stack, capped at double, while both counts
    /// are nonzero.
    /// </summary>
    public class PressureEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastPressureValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            // Idle when either count is 0. The cache is set to 0 here and -1 on disable; both
            // differ from any positive product, so the next active frame rebuilds.
            if (mono == null || mono.pressureStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastPressureValue = 0;
                return;
            }

            // The cache key is the product, and the formula depends only on it, so 2 hits × 3
            // stacks and 3 × 2 rightly share one result. For example 3 hits × 1 stack gives 1.6,
            // and a product of 5 or more gives 2.
            int pressureValue = mono.pressureHitCount * mono.pressureStacks;

            // Пересчитываем только если значение изменилось
            if (pressureValue == lastPressureValue) return;

            // Clearing first makes the new multiplier replace the old one rather than add to it.
            if (modifiersActive) ClearModifiers();

            // Применяем: min(1 + 0.2 * pressureHitCount * pressureStacks, 2)
            const float MAX_DAMAGE_MULT = 2f;
            gunStatModifier.damage_mult = Mathf.Min(1f + 0.2f * mono.pressureHitCount * mono.pressureStacks, MAX_DAMAGE_MULT);

            ApplyModifiers();

            lastPressureValue = pressureValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            // -1 forces a rebuild after re-enabling, even when the product is unchanged.
            lastPressureValue = -1;
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) ClearModifiers();
        }
    }

    /// <summary>
    /// Cadence — reload time -10% per stack per pressure hit, min 20%
    /// </summary>
    public class CadenceEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastCadenceValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            if (mono == null || mono.cadenceStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastCadenceValue = 0;
                return;
            }

            // Reload multiplier falls 0.1 per unit of product: 3 hits × 1 stack gives 0.7, and 4
            // hits × 2 stacks reaches the 0.2 floor.
            int cadenceValue = mono.pressureHitCount * mono.cadenceStacks;

            // Пересчитываем только если значение изменилось
            if (cadenceValue == lastCadenceValue) return;

            if (modifiersActive) ClearModifiers();

            const float MIN_RELOAD_MULT = 0.2f;
            gunAmmoStatModifier.reloadTimeMultiplier_mult = Mathf.Max(1f - 0.1f * mono.pressureHitCount * mono.cadenceStacks, MIN_RELOAD_MULT);

            ApplyModifiers();

            lastCadenceValue = cadenceValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            lastCadenceValue = -1;
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) ClearModifiers();
        }
    }

    /// <summary>
    /// Parry — block cooldown -10% per stack per pressure hit, min 50%
    /// </summary>
    public class ParryEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastParryValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            if (mono == null || mono.parryStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastParryValue = 0;
                return;
            }

            // Block cooldown multiplier falls 0.1 per unit of product, for example 2 hits × 1
            // stack gives 0.8; the 0.5 floor is reached at a product of 5.
            int parryValue = mono.pressureHitCount * mono.parryStacks;

            // Пересчитываем только если значение изменилось
            if (parryValue == lastParryValue) return;

            if (modifiersActive) ClearModifiers();

            const float MIN_BLOCK_CD_MULT = 0.5f;
            blockModifier.cdMultiplier_mult = Mathf.Max(1f - 0.1f * mono.pressureHitCount * mono.parryStacks, MIN_BLOCK_CD_MULT);

            ApplyModifiers();

            lastParryValue = parryValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            lastParryValue = -1;
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) ClearModifiers();
        }
    }
    /// <summary>
    /// Pressure эффект для Accelerate
    /// </summary>
    public class AccelerateEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastAccelerateValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            if (mono == null || mono.accelerateStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastAccelerateValue = 0;
                return;
            }

            // Product 3 gives 1.3 movement; the 1.8 cap is reached at a product of 8.
            int accelerateValue = mono.pressureHitCount * mono.accelerateStacks;

            // Пересчитываем только если значение изменилось
            if (accelerateValue == lastAccelerateValue) return;

            if (modifiersActive) ClearModifiers();

            // Применяем: min(1 + 0.1 * pressureHitCount * accelerateStacks, 1.8)
            const float MAX_MOVEMENT_MULT = 1.8f;
            characterStatModifiersModifier.movementSpeed_mult = Mathf.Min(1f + 0.1f * mono.pressureHitCount * mono.accelerateStacks, MAX_MOVEMENT_MULT);

            ApplyModifiers();

            lastAccelerateValue = accelerateValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            lastAccelerateValue = -1;
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) ClearModifiers();
        }
    }
    /// <summary>
    /// Pressure эффект для Quicken (ускорение атаки)
    /// </summary>
    public class QuickenEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastQuickenValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            if (mono == null || mono.quickenStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastQuickenValue = 0;
                return;
            }

            // Lowers attackSpeed_mult by 0.1 per unit of product, for example a product of 4 gives
            // 0.6; the 0.2 floor is reached at 8.
            int quickenValue = mono.pressureHitCount * mono.quickenStacks;

            if (quickenValue == lastQuickenValue) return;

            if (modifiersActive) ClearModifiers();

            const float MIN_ATTACK_SPEED_MULT = 0.2f; // минимум 20% времени = максимум 5x скорость
            gunStatModifier.attackSpeed_mult = Mathf.Max(1f - 0.1f * mono.pressureHitCount * mono.quickenStacks, MIN_ATTACK_SPEED_MULT);

            ApplyModifiers();

            lastQuickenValue = quickenValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            lastQuickenValue = -1;
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) ClearModifiers();
        }
    }

    /// <summary>
    /// Pressure эффект для Rapid
    /// </summary>
    public class RapidEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastRapidValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            if (mono == null || mono.rapidStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastRapidValue = 0;
                return;
            }

            // Product 5 gives 1.5 projectile speed; the cap of 2 is reached at a product of 10.
            int rapidValue = mono.pressureHitCount * mono.rapidStacks;

            // Пересчитываем только если значение изменилось
            if (rapidValue == lastRapidValue) return;

            if (modifiersActive) ClearModifiers();

            // Применяем: min(1 + 0.1 * pressureHitCount * rapidStacks, 2)
            const float MAX_PROJECTILE_SPEED_MULT = 2f;
            gunStatModifier.projectileSpeed_mult = Mathf.Min(1f + 0.1f * mono.pressureHitCount * mono.rapidStacks, MAX_PROJECTILE_SPEED_MULT);

            ApplyModifiers();

            lastRapidValue = rapidValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            lastRapidValue = -1;
        }

        public override void OnOnDestroy()
        {
            if (modifiersActive) ClearModifiers();
        }
    }

    /// <summary>
    /// Pressure эффект для Devour
    /// </summary>
    public class DevourEffect : ReversibleEffect
    {
        private PainFuelMono mono;
        private int lastDevourValue = -1;

        public override void OnAwake()
        {
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            applyImmediately = false;
            mono = GetComponent<PainFuelMono>();
        }

        public override void OnUpdate()
        {
            if (mono == null || mono.devourStacks == 0 || mono.pressureHitCount == 0)
            {
                if (modifiersActive) ClearModifiers();
                lastDevourValue = 0;
                return;
            }

            // Adds 0.1 life steal per unit of product, for example a product of 4 gives 0.4; the
            // cap of 1 is reached at 10.
            int devourValue = mono.pressureHitCount * mono.devourStacks;

            // Пересчитываем только если значение изменилось
            if (devourValue == lastDevourValue) return;

            if (modifiersActive) ClearModifiers();

            // Применяем: min(0.1 * pressureHitCount * devourStacks, 1)
            const float MAX_LIFE_STEAL = 1f;
            characterStatModifiersModifier.lifeSteal_add = Mathf.Min(0.1f * mono.pressureHitCount * mono.devourStacks, MAX_LIFE_STEAL);

            ApplyModifiers();

            lastDevourValue = devourValue;
        }

        public override void OnOnDisable()
        {
            if (modifiersActive) ClearModifiers();
            lastDevourValue = -1;
        }

        public override void OnOnDestroy()
        {
            // Like the other pressure effects, destruction only withdraws whatever modifiers are
            // still active.
            if (modifiersActive) ClearModifiers();
        }
    }
}
