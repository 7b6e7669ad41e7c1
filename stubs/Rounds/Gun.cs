// Stand-in for the game ROUNDS: Gun, which fires the bursts of bullets (the player's gun and each card's template of gun stats).
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Gun : MonoBehaviour
{
    // Bullet speed in units per second at projectileSpeed 1, and the bullets' gravity at gravity 1.
    public const float BaseBulletSpeed = 100f;
    public const float BaseBulletGravity = 15f;

    public Player player;
    public Transform shootPosition;
    public ProjectilesToSpawn[] projectiles;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public Action<GameObject> ShootPojectileAction;

    // On the player's gun the current stats; on a card's template the values ApplyCardStats adds or multiplies.
    public float damage = 1f;
    public float bulletDamageMultiplier = 1f;
    public float damageAfterDistanceMultiplier = 1f;
    public float attackSpeed = 0.3f;
    public float attackSpeedMultiplier = 1f;
    public float projectileSpeed = 1f;
    public float projectielSimulatonSpeed = 1f;
    public float gravity = 1f;
    public float drag;
    public float dragMinSpeed = 1f;
    public float spread;
    public float multiplySpread = 1f;
    // 0: each bullet at a random angle within the spread; 1: bullets evenly across it.
    public float evenSpread;
    public int numberOfProjectiles = 1;
    public int bursts;
    public float timeBetweenBullets;
    public int reflects;
    public int ammo;
    public float reloadTime = 1f;
    public float reloadTimeAdd;
    public float knockback = 1f;
    public float recoil;
    public float recoilMuiltiplier = 1f;
    public float size;
    public float projectileSize;
    public float slow;
    public float percentageDamage;
    public float destroyBulletAfter;
    public float dmgMOnBounce = 1f;
    public float speedMOnBounce = 1f;
    public float hitMovementMultiplier = 1f;
    public float shake;
    public float cos;
    public bool unblockable;
    public bool ignoreWalls;
    public bool lockGunToDefault;
    public bool dontAllowAutoFire;
    public bool spawnSkelletonSquare;
    public bool useCharge;
    public float chargeNumberOfProjectilesTo;
    public float chargeSpeedTo;
    public float chargeSpreadTo;
    public float chargeEvenSpreadTo;
    public float chargeRecoilTo;
    public float chargeDamageMultiplier = 1f;
    public float currentCharge;
    public float forceSpecificAttackSpeed;
    public float overheatMultiplier;
    public float bodyRecoil;
    public float explodeNearEnemyRange;
    public float explodeNearEnemyDamage;
    public int smartBounce;
    public int randomBounces;
    public int bulletPortal;
    public bool waveMovement;
    public bool teleport;
    public bool isProjectileGun = true;
    public int attackID = -1;
    public Color projectileColor = Color.black;

    public float sinceAttack = 10f;
    public bool isReloading;

    private GunAmmo gunAmmo;

    private void Start()
    {
        if (player == null)
        {
            player = GetComponentInParent<Player>();
        }
        if (shootPosition == null)
        {
            GameObject shoot = new GameObject("ShootPosition");
            shoot.transform.SetParent(transform, false);
            shootPosition = shoot.transform;
        }
        if (projectiles == null || projectiles.Length == 0)
        {
            projectiles = new ProjectilesToSpawn[] { new ProjectilesToSpawn { objectToSpawn = ProjectilesToSpawn.BulletPrefab() } };
        }
    }

    private void Update()
    {
        sinceAttack += Time.deltaTime;
    }

    // Back to the base gun (and its magazine): what Player.FullReset and a new match start from.
    public void ResetStats()
    {
        damage = 1f;
        bulletDamageMultiplier = 1f;
        damageAfterDistanceMultiplier = 1f;
        attackSpeed = 0.3f;
        attackSpeedMultiplier = 1f;
        projectileSpeed = 1f;
        projectielSimulatonSpeed = 1f;
        gravity = 1f;
        drag = 0f;
        dragMinSpeed = 1f;
        spread = 0f;
        multiplySpread = 1f;
        evenSpread = 0f;
        numberOfProjectiles = 1;
        bursts = 0;
        timeBetweenBullets = 0f;
        reflects = 0;
        ammo = 0;
        reloadTime = 1f;
        reloadTimeAdd = 0f;
        knockback = 1f;
        recoil = 0f;
        recoilMuiltiplier = 1f;
        size = 0f;
        projectileSize = 0f;
        slow = 0f;
        percentageDamage = 0f;
        destroyBulletAfter = 0f;
        dmgMOnBounce = 1f;
        speedMOnBounce = 1f;
        hitMovementMultiplier = 1f;
        shake = 0f;
        cos = 0f;
        unblockable = false;
        ignoreWalls = false;
        lockGunToDefault = false;
        dontAllowAutoFire = false;
        spawnSkelletonSquare = false;
        useCharge = false;
        chargeNumberOfProjectilesTo = 0f;
        chargeSpeedTo = 0f;
        chargeSpreadTo = 0f;
        chargeEvenSpreadTo = 0f;
        chargeRecoilTo = 0f;
        chargeDamageMultiplier = 1f;
        currentCharge = 0f;
        forceSpecificAttackSpeed = 0f;
        overheatMultiplier = 0f;
        bodyRecoil = 0f;
        explodeNearEnemyRange = 0f;
        explodeNearEnemyDamage = 0f;
        smartBounce = 0;
        randomBounces = 0;
        bulletPortal = 0;
        waveMovement = false;
        teleport = false;
        projectileColor = Color.black;
        objectsToSpawn = new ObjectsToSpawn[0];
        sinceAttack = 10f;
        isReloading = false;
        GunAmmo a = Ammo;
        if (a != null)
        {
            a.ResetStats();
        }
    }

    private GunAmmo Ammo
    {
        get
        {
            if (gunAmmo == null)
            {
                gunAmmo = GetComponentInChildren<GunAmmo>();
            }
            return gunAmmo;
        }
    }

    // Seconds between two attacks.
    public float AttackCooldown()
    {
        return attackSpeed * attackSpeedMultiplier;
    }

    // True when the attack cooldown has passed (readyAmount lets a caller ask a little early) and ammo is loaded.
    public bool IsReady(float readyAmount = 0f)
    {
        if (sinceAttack + readyAmount < AttackCooldown())
        {
            return false;
        }
        GunAmmo a = Ammo;
        return a == null || a.CurrentAmmo() > 0;
    }

    // Fires when ready: one ammo, then every burst of projectiles. A stunned or dead player can't shoot.
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        if (player != null && player.data != null && (player.data.dead || player.data.isStunned))
        {
            return false;
        }
        if (!forceAttack && sinceAttack < AttackCooldown())
        {
            return false;
        }
        GunAmmo a = Ammo;
        if (useAmmo && a != null && !a.TryUse())
        {
            return false;
        }
        sinceAttack = 0f;
        currentCharge = charge;
        if (bursts > 1 && timeBetweenBullets > 0f)
        {
            StartCoroutine(FireBursts(damageM));
        }
        else
        {
            for (int i = 0; i < Mathf.Max(1, bursts); i++)
            {
                FireBurst(damageM);
            }
        }
        return true;
    }

    private IEnumerator FireBursts(float damageM)
    {
        for (int i = 0; i < bursts; i++)
        {
            if (i > 0)
            {
                yield return new WaitForSeconds(timeBetweenBullets);
            }
            FireBurst(damageM);
        }
    }

    // One burst: numberOfProjectiles bullets from the shoot position, spread around the aim direction.
    private void FireBurst(float damageM)
    {
        GameObject prefab = projectiles != null && projectiles.Length > 0 && projectiles[0] != null && projectiles[0].objectToSpawn != null
            ? projectiles[0].objectToSpawn
            : ProjectilesToSpawn.BulletPrefab();
        int count = Mathf.Max(1, numberOfProjectiles);
        Vector3 origin = shootPosition != null ? shootPosition.position : transform.position;
        Vector3 aim = AimDirection();
        float seed = UnityEngine.Random.Range(0f, 1f);
        for (int i = 0; i < count; i++)
        {
            float angle = SpreadAngle(i, count);
            Vector3 dir = Quaternion.AngleAxis(angle, Vector3.forward) * aim;
            GameObject bullet = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.LookRotation(dir, Vector3.up));
            bullet.SetActive(true);
            BulletInit(bullet, count, damageM, seed);
            ShootPojectileAction?.Invoke(bullet);
        }
    }

    private Vector3 AimDirection()
    {
        Vector3 aim = Vector3.zero;
        if (player != null && player.data != null)
        {
            aim = player.data.input != null && player.data.input.aimDirection.sqrMagnitude > 0.0001f
                ? player.data.input.aimDirection
                : player.data.aimDirection;
        }
        aim.z = 0f;
        if (aim.sqrMagnitude < 0.0001f)
        {
            aim = Vector3.right;
        }
        return aim.normalized;
    }

    // Degrees off the aim: random within the spread, pulled toward even steps across it by evenSpread.
    private float SpreadAngle(int index, int count)
    {
        float width = spread * multiplySpread * 90f;
        if (width <= 0f)
        {
            return 0f;
        }
        float random = UnityEngine.Random.Range(-width, width);
        float even = count > 1 ? Mathf.Lerp(-width, width, index / (float)(count - 1)) : 0f;
        return Mathf.Lerp(random, even, Mathf.Clamp01(evenSpread));
    }

    // Gives a spawned bullet this gun's stats, owner and added objects.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletInit(GameObject bullet, int usedNumberOfProjectiles, float damageM, float randomSeed, bool useAmmo = true)
    {
        if (bullet == null)
        {
            return;
        }
        if (objectsToSpawn != null)
        {
            foreach (ObjectsToSpawn o in objectsToSpawn)
            {
                if (o != null && o.AddToProjectile != null)
                {
                    GameObject added = UnityEngine.Object.Instantiate(o.AddToProjectile, bullet.transform.position, bullet.transform.rotation, bullet.transform);
                    added.SetActive(true);
                }
            }
        }
        SpawnedAttack attack = bullet.GetComponent<SpawnedAttack>();
        if (attack != null)
        {
            attack.spawner = player;
        }
        ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
        if (hit != null)
        {
            hit.damage *= damage * bulletDamageMultiplier * damageM;
            hit.damageAfterDistanceMultiplier = damageAfterDistanceMultiplier;
            hit.percentageDamage = percentageDamage;
            hit.movementSlow = slow;
            hit.force = knockback;
            hit.unblockable = unblockable;
            hit.shake = shake;
            hit.projectileColor = projectileColor;
            hit.ownPlayer = player;
            hit.ownWeapon = gameObject;
            hit.team = player != null ? player.teamID : -1;
            hit.objectsToSpawn = objectsToSpawn ?? new ObjectsToSpawn[0];
        }
        RayHitReflect reflect = bullet.GetComponent<RayHitReflect>();
        if (reflect != null)
        {
            reflect.reflects = reflects;
            reflect.dmgM = dmgMOnBounce;
            reflect.speedM = speedMOnBounce;
        }
        RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
        if (trail != null && ignoreWalls)
        {
            // Through walls: the trail no longer sees the map's solid layer.
            trail.mask = trail.mask & ~LayerMask.GetMask("Default");
        }
        MoveTransform move = bullet.GetComponent<MoveTransform>();
        if (move != null)
        {
            move.velocity = bullet.transform.forward * (BaseBulletSpeed * projectileSpeed);
            move.gravity = BaseBulletGravity * gravity;
            move.drag = drag;
            move.dragMinSpeed = dragMinSpeed;
            move.multiplier = projectielSimulatonSpeed;
        }
        if (destroyBulletAfter > 0f)
        {
            bullet.AddComponent<RemoveAfterSeconds>().seconds = destroyBulletAfter;
        }
        if (projectileSize > 0f || size > 0f)
        {
            bullet.transform.localScale *= 1f + projectileSize + size;
        }
    }
}
