// Stand-in for the game ROUNDS: ApplyCardStats, which adds and multiplies a card's template Gun, CharacterStatModifiers and Block onto a player.
using System.Collections.Generic;
using UnityEngine;

// A card's templates hold, for each stat, the factor it multiplies by or the amount it adds; a template
// that changes nothing has every factor 1 and every amount 0 (Gun: attackSpeed 1, numberOfProjectiles 0).
public class ApplyCardStats : MonoBehaviour
{
    public void ApplyStats(Player player)
    {
        CharacterData data = player.data;
        Gun cardGun = GetComponent<Gun>();
        if (cardGun != null && data.weaponHandler != null && data.weaponHandler.gun != null)
        {
            Gun gun = data.weaponHandler.gun;
            ApplyGun(cardGun, gun, gun.GetComponentInChildren<GunAmmo>());
        }
        CharacterStatModifiers cardStats = GetComponent<CharacterStatModifiers>();
        if (cardStats != null)
        {
            ApplyCharacter(cardStats, data);
        }
        Block cardBlock = GetComponent<Block>();
        if (cardBlock != null)
        {
            data.block.cdMultiplier *= cardBlock.cdMultiplier;
            data.block.cdAdd += cardBlock.cdAdd;
            data.block.additionalBlocks += cardBlock.additionalBlocks;
        }
    }

    private static void ApplyGun(Gun card, Gun gun, GunAmmo ammo)
    {
        gun.damage *= card.damage;
        gun.bulletDamageMultiplier *= card.bulletDamageMultiplier;
        gun.damageAfterDistanceMultiplier *= card.damageAfterDistanceMultiplier;
        gun.attackSpeed *= card.attackSpeed;
        gun.attackSpeedMultiplier *= card.attackSpeedMultiplier;
        gun.projectileSpeed *= card.projectileSpeed;
        gun.projectielSimulatonSpeed *= card.projectielSimulatonSpeed;
        gun.gravity *= card.gravity;
        gun.knockback *= card.knockback;
        gun.multiplySpread *= card.multiplySpread;
        gun.recoilMuiltiplier *= card.recoilMuiltiplier;
        gun.dmgMOnBounce *= card.dmgMOnBounce;
        gun.speedMOnBounce *= card.speedMOnBounce;
        gun.hitMovementMultiplier *= card.hitMovementMultiplier;

        gun.numberOfProjectiles = Mathf.Max(1, gun.numberOfProjectiles + card.numberOfProjectiles);
        gun.bursts += card.bursts;
        gun.timeBetweenBullets += card.timeBetweenBullets;
        gun.spread += card.spread;
        gun.evenSpread += card.evenSpread;
        gun.reflects += card.reflects;
        gun.drag += card.drag;
        gun.recoil += card.recoil;
        gun.size += card.size;
        gun.projectileSize += card.projectileSize;
        gun.slow += card.slow;
        gun.percentageDamage += card.percentageDamage;
        gun.destroyBulletAfter += card.destroyBulletAfter;
        gun.shake += card.shake;

        gun.unblockable |= card.unblockable;
        gun.ignoreWalls |= card.ignoreWalls;
        gun.lockGunToDefault |= card.lockGunToDefault;
        gun.dontAllowAutoFire |= card.dontAllowAutoFire;
        if (card.projectileColor != Color.black)
        {
            gun.projectileColor = card.projectileColor;
        }
        if (card.objectsToSpawn != null && card.objectsToSpawn.Length > 0)
        {
            List<ObjectsToSpawn> objects = new List<ObjectsToSpawn>(gun.objectsToSpawn ?? new ObjectsToSpawn[0]);
            objects.AddRange(card.objectsToSpawn);
            gun.objectsToSpawn = objects.ToArray();
        }

        if (ammo != null)
        {
            ammo.maxAmmo = Mathf.Max(1, ammo.maxAmmo + card.ammo);
            ammo.reloadTimeMultiplier *= card.reloadTime;
            ammo.reloadTimeAdd += card.reloadTimeAdd;
            ammo.ReloadAmmo(false);
        }
    }

    private static void ApplyCharacter(CharacterStatModifiers card, CharacterData data)
    {
        CharacterStatModifiers stats = data.stats;
        stats.health *= card.health;
        data.maxHealth *= card.health;
        data.health *= card.health;
        stats.movementSpeed *= card.movementSpeed;
        stats.jump *= card.jump;
        stats.gravity *= card.gravity;
        stats.sizeMultiplier *= card.sizeMultiplier;

        stats.lifeSteal += card.lifeSteal;
        stats.regen += card.regen;
        data.healthHandler.regeneration += card.regen;
        stats.numberOfJumps += card.numberOfJumps;
        stats.respawns += card.respawns;
        stats.remainingRespawns += card.respawns;
        stats.secondsToTakeDamageOver += card.secondsToTakeDamageOver;

        if (card.AddObjectToPlayer != null)
        {
            GameObject added = Instantiate(card.AddObjectToPlayer, data.transform.position, data.transform.rotation, data.transform);
            added.SetActive(true);
            stats.objectsAddedToPlayer.Add(added);
        }
        stats.WasUpdated();
    }
}
