// Stand-in for the game ROUNDS: ProjectileHit, a bullet's damage and what happens when it hits (block, damage, spawned objects, hit effects).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class ProjectileHit : MonoBehaviour
{
    public float damage = 55f;
    public float damageAfterDistanceMultiplier = 1f;
    public float percentageDamage;
    public float dealDamageMultiplierr = 1f;
    public float force;
    public float movementSlow;
    public float stun;
    public float shake;
    public bool unblockable;
    public bool destroyOnBlock;
    public bool fullSelfDamage;
    public bool sendCollisions = true;
    public bool bulletCanDealDeamage = true;
    public bool isAllowedToSpawnObjects = true;
    public Color projectileColor = Color.black;
    public Player ownPlayer;
    public GameObject ownWeapon;
    public int team = -1;
    public PhotonView view;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public List<RayHitEffect> effects = new List<RayHitEffect>();
    // Seconds since the bullet last bounced.
    public float sinceReflect = 10f;

    private bool hasControl = true;
    private SpawnedAttack spawnedAttack;
    // Players this bullet can no longer hit: the shooter until it bounces, and each player it has hit.
    private List<HealthHandler> playersHit = new List<HealthHandler>();
    // The hit being handled, so RPCA_DoHit knows the collider of a wall.
    private HitInfo currentHit;

    private void Start()
    {
        view = GetComponent<PhotonView>();
        hasControl = view == null || view.IsMine;
        spawnedAttack = GetComponent<SpawnedAttack>();
        if (ownPlayer == null && spawnedAttack != null)
        {
            ownPlayer = spawnedAttack.spawner;
        }
        if (effects == null)
        {
            effects = new List<RayHitEffect>();
        }
        foreach (RayHitEffect effect in GetComponentsInChildren<RayHitEffect>())
        {
            if (!effects.Contains(effect))
            {
                effects.Add(effect);
            }
        }
        ResortHitEffects();
        if (!fullSelfDamage && ownPlayer != null && ownPlayer.data != null && ownPlayer.data.healthHandler != null)
        {
            AddPlayerToHeld(ownPlayer.data.healthHandler);
        }
    }

    private void Update()
    {
        sinceReflect += Time.deltaTime;
    }

    // Puts the bounce after the other effects and the retarget after the bounce, keeping the rest in order.
    public void ResortHitEffects()
    {
        List<RayHitEffect> sorted = new List<RayHitEffect>();
        for (int rank = 0; rank < 3; rank++)
        {
            foreach (RayHitEffect effect in effects)
            {
                if (Rank(effect) == rank)
                {
                    sorted.Add(effect);
                }
            }
        }
        effects = sorted;
    }

    private static int Rank(RayHitEffect effect)
    {
        if (effect is RayHitReflect)
        {
            return 1;
        }
        return effect is BounceEffectRetarget ? 2 : 0;
    }

    public bool CanHit(HealthHandler health)
    {
        return health != null && !playersHit.Contains(health);
    }

    public void AddPlayerToHeld(HealthHandler health)
    {
        if (health != null && !playersHit.Contains(health))
        {
            playersHit.Add(health);
        }
    }

    public void RemoveOwnPlayerFromPlayersHit()
    {
        if (ownPlayer != null && ownPlayer.data != null)
        {
            playersHit.Remove(ownPlayer.data.healthHandler);
        }
    }

    // Called by RayCastTrail when the bullet reaches a player, a wall or the map's edge.
    public void Hit(HitInfo hit)
    {
        int viewID = -1;
        int colliderID = -1;
        bool wasBlocked = false;
        Player target = hit.transform != null ? hit.transform.GetComponentInParent<Player>() : null;
        if (target != null && target.data != null && target.data.view != null)
        {
            viewID = target.data.view.ViewID;
            wasBlocked = !unblockable && target.data.block != null && target.data.block.IsBlocking();
        }
        if (hit.collider != null)
        {
            colliderID = hit.collider.GetInstanceID();
        }
        MoveTransform move = GetComponent<MoveTransform>();
        Vector2 vel = move != null ? (Vector2)move.velocity : Vector2.zero;
        currentHit = hit;
        RPCA_DoHit(hit.point, hit.normal, vel, viewID, colliderID, wasBlocked);
        currentHit = null;
        // The game holds the player a bullet reached, also when a patch cancels the hit (a dodge): it flies through.
        if (target != null && target.data != null)
        {
            AddPlayerToHeld(target.data.healthHandler);
        }
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false)
    {
        HitInfo hit = new HitInfo { point = hitPoint, normal = hitNormal };
        HealthHandler health = null;
        Player target = null;
        PhotonView targetView = viewID != -1 ? PhotonNetwork.GetPhotonView(viewID) : null;
        if (targetView != null)
        {
            hit.transform = targetView.transform;
            hit.collider = targetView.GetComponentInChildren<Collider2D>();
            hit.rigidbody = targetView.GetComponent<Rigidbody2D>();
            health = targetView.GetComponent<HealthHandler>();
            target = targetView.GetComponent<Player>();
        }
        else if (currentHit != null)
        {
            hit.transform = currentHit.transform;
            hit.collider = currentHit.collider;
            hit.rigidbody = currentHit.rigidbody;
        }

        if (wasBlocked && target != null)
        {
            Block block = target.data != null ? target.data.block : target.GetComponent<Block>();
            if (block != null)
            {
                block.blocked(gameObject, transform.forward, hitPoint);
            }
            // The blocked bullet flies on (it can no longer hit this player) unless it is made to stop on a block.
            AddPlayerToHeld(health);
            if (destroyOnBlock)
            {
                Destroy(gameObject);
            }
            return;
        }

        if (health != null)
        {
            if (!CanHit(health))
            {
                return;
            }
            AddPlayerToHeld(health);
            if (hasControl)
            {
                float amount = damage * DistanceMultiplier();
                if (percentageDamage != 0f && target != null && target.data != null)
                {
                    amount += target.data.maxHealth * percentageDamage;
                }
                amount = (bulletCanDealDeamage ? amount : 1f) * dealDamageMultiplierr;
                Vector2 dir = vel.sqrMagnitude > 0.0001f ? vel.normalized : (Vector2)transform.forward;
                health.CallTakeDamage(dir * amount, hitPoint, ownWeapon, ownPlayer, true);
                if (force != 0f)
                {
                    health.TakeForce(dir * (force * amount), ForceMode2D.Impulse);
                }
                if (movementSlow != 0f && target != null && target.data != null && target.data.stats != null)
                {
                    target.data.stats.RPCA_AddSlow(movementSlow, false);
                }
                if (stun > 0f && target != null && target.data != null && target.data.stunHandler != null)
                {
                    target.data.stunHandler.AddStun(stun);
                }
            }
        }

        if (isAllowedToSpawnObjects && objectsToSpawn != null)
        {
            foreach (ObjectsToSpawn o in objectsToSpawn)
            {
                if (o != null)
                {
                    ObjectsToSpawn.SpawnObject(transform, hit, o, health, team, damage, spawnedAttack, wasBlocked);
                }
            }
        }

        HasToReturn result = HasToReturn.canContinue;
        foreach (RayHitEffect effect in effects.ToArray())
        {
            if (effect != null && effect.DoHitEffect(hit) == HasToReturn.hasToReturn)
            {
                result = HasToReturn.hasToReturn;
            }
        }
        if (result == HasToReturn.canContinue)
        {
            Destroy(gameObject);
        }
    }

    // Damage grows (or falls) toward damageAfterDistanceMultiplier over the first 50 units flown.
    private float DistanceMultiplier()
    {
        MoveTransform move = GetComponent<MoveTransform>();
        if (move == null || damageAfterDistanceMultiplier == 1f)
        {
            return 1f;
        }
        return Mathf.Lerp(1f, damageAfterDistanceMultiplier, Mathf.Clamp01(move.distanceTravelled / 50f));
    }
}
