// Replacement for ModdingUtils: the reversible stat modifiers of the gun, its ammo, the player's stats, block and health.
using UnityEngine;

namespace ModdingUtils.Extensions
{
    // Each modifier remembers what it changed and gives exactly that back when removed: a multiplier is
    // divided out again (so several modifiers and card picks may come between), a multiplier of 0 and an
    // addition are undone by the change they made.

    public class GunStatModifier
    {
        /// <summary>
        /// Only damage, attack speed, projectile speed and reflects can be changed in this stub;
        /// the GunStatModifier of ModdingUtils has fields for many more gun stats.
        /// </summary>
        public float damage_mult = 1f;
        public float attackSpeed_mult = 1f;
        public float projectileSpeed_mult = 1f;
        public int reflects_add;
        public int reflects_mult = 1;

        private bool applied;
        private Undo damage;
        private Undo attackSpeed;
        private Undo projectileSpeed;
        private int reflectsChange;

        public void ApplyGunStatModifier(Gun gun)
        {
            if (applied)
            {
                RemoveGunStatModifier(gun, false);
            }
            gun.damage = damage.Multiply(gun.damage, damage_mult);
            gun.attackSpeed = attackSpeed.Multiply(gun.attackSpeed, attackSpeed_mult);
            gun.projectileSpeed = projectileSpeed.Multiply(gun.projectileSpeed, projectileSpeed_mult);
            int reflects = (gun.reflects + reflects_add) * reflects_mult;
            reflectsChange = reflects - gun.reflects;
            gun.reflects = reflects;
            applied = true;
        }

        // clear: also set the modifier back to no change.
        public void RemoveGunStatModifier(Gun gun, bool clear = true)
        {
            if (applied && gun != null)
            {
                gun.damage = damage.Restore(gun.damage);
                gun.attackSpeed = attackSpeed.Restore(gun.attackSpeed);
                gun.projectileSpeed = projectileSpeed.Restore(gun.projectileSpeed);
                gun.reflects -= reflectsChange;
            }
            applied = false;
            if (clear)
            {
                damage_mult = 1f;
                attackSpeed_mult = 1f;
                projectileSpeed_mult = 1f;
                reflects_add = 0;
                reflects_mult = 1;
            }
        }
    }

    public class GunAmmoStatModifier
    {
        public int maxAmmo_add;
        public int maxAmmo_mult = 1;
        public float reloadTimeMultiplier_mult = 1f;

        private bool applied;
        private int maxAmmoChange;
        private Undo reloadTimeMultiplier;

        public void ApplyGunAmmoStatModifier(GunAmmo gunAmmo)
        {
            if (applied)
            {
                RemoveGunAmmoStatModifier(gunAmmo, false);
            }
            int maxAmmo = Mathf.Max(1, (gunAmmo.maxAmmo + maxAmmo_add) * maxAmmo_mult);
            maxAmmoChange = maxAmmo - gunAmmo.maxAmmo;
            gunAmmo.maxAmmo = maxAmmo;
            gunAmmo.reloadTimeMultiplier = reloadTimeMultiplier.Multiply(gunAmmo.reloadTimeMultiplier, reloadTimeMultiplier_mult);
            applied = true;
        }

        public void RemoveGunAmmoStatModifier(GunAmmo gunAmmo, bool clear = true)
        {
            if (applied && gunAmmo != null)
            {
                gunAmmo.maxAmmo = Mathf.Max(1, gunAmmo.maxAmmo - maxAmmoChange);
                gunAmmo.reloadTimeMultiplier = reloadTimeMultiplier.Restore(gunAmmo.reloadTimeMultiplier);
            }
            applied = false;
            if (clear)
            {
                maxAmmo_add = 0;
                maxAmmo_mult = 1;
                reloadTimeMultiplier_mult = 1f;
            }
        }
    }

    public class CharacterStatModifiersModifier
    {
        /// <summary>
        /// Only movement speed, jump and life steal can be changed in this stub; the ModdingUtils
        /// class of this name covers many more of the player's stats.
        /// </summary>
        public float movementSpeed_mult = 1f;
        public float jump_mult = 1f;
        public float lifeSteal_add;

        private bool applied;
        private Undo movementSpeed;
        private Undo jump;
        private float lifeStealChange;

        public void ApplyCharacterStatModifiersModifier(CharacterStatModifiers stats)
        {
            if (applied)
            {
                RemoveCharacterStatModifiersModifier(stats, false);
            }
            stats.movementSpeed = movementSpeed.Multiply(stats.movementSpeed, movementSpeed_mult);
            stats.jump = jump.Multiply(stats.jump, jump_mult);
            lifeStealChange = lifeSteal_add;
            stats.lifeSteal += lifeStealChange;
            applied = true;
        }

        public void RemoveCharacterStatModifiersModifier(CharacterStatModifiers stats, bool clear = true)
        {
            if (applied && stats != null)
            {
                stats.movementSpeed = movementSpeed.Restore(stats.movementSpeed);
                stats.jump = jump.Restore(stats.jump);
                stats.lifeSteal -= lifeStealChange;
            }
            applied = false;
            if (clear)
            {
                movementSpeed_mult = 1f;
                jump_mult = 1f;
                lifeSteal_add = 0f;
            }
        }
    }

    public class BlockModifier
    {
        public float cdMultiplier_mult = 1f;

        private bool applied;
        private Undo cdMultiplier;

        public void ApplyBlockModifier(Block block)
        {
            if (applied)
            {
                RemoveBlockModifier(block, false);
            }
            block.cdMultiplier = cdMultiplier.Multiply(block.cdMultiplier, cdMultiplier_mult);
            applied = true;
        }

        public void RemoveBlockModifier(Block block, bool clear = true)
        {
            if (applied && block != null)
            {
                block.cdMultiplier = cdMultiplier.Restore(block.cdMultiplier);
            }
            applied = false;
            if (clear)
            {
                cdMultiplier_mult = 1f;
            }
        }
    }

    public class CharacterDataModifier
    {
        public float maxHealth_mult = 1f;

        private bool applied;
        private Undo maxHealth;

        // Max health and health change together, so the player keeps the same share of its health.
        public void ApplyCharacterDataModifier(CharacterData data)
        {
            if (applied)
            {
                RemoveCharacterDataModifier(data, false);
            }
            float before = data.maxHealth;
            data.maxHealth = maxHealth.Multiply(data.maxHealth, maxHealth_mult);
            KeepHealthShare(data, before);
            applied = true;
        }

        public void RemoveCharacterDataModifier(CharacterData data, bool clear = true)
        {
            if (applied && data != null)
            {
                float before = data.maxHealth;
                data.maxHealth = maxHealth.Restore(data.maxHealth);
                KeepHealthShare(data, before);
            }
            applied = false;
            if (clear)
            {
                maxHealth_mult = 1f;
            }
        }

        private static void KeepHealthShare(CharacterData data, float maxBefore)
        {
            if (maxBefore > 0f && !data.dead)
            {
                data.health = Mathf.Min(data.maxHealth, data.health * data.maxHealth / maxBefore);
            }
        }
    }

    // One multiplied stat: how to give back exactly what the multiplication changed.
    internal struct Undo
    {
        private float factor;
        private float change;

        public float Multiply(float value, float mult)
        {
            float result = value * mult;
            factor = mult;
            change = result - value;
            return result;
        }

        public float Restore(float value)
        {
            return factor != 0f ? value / factor : value - change;
        }
    }
}
