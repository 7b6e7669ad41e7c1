/*
 * Turns a bullet's impact on a surface into a row of up to nine ground fires, but only for owners
 * who carry ScorchEffect. DoHitEffect runs on the projectile and skips player hits. It then sends
 * one RPC with the owner's ID, the impact point, the surface normal and the owner's fire and burn
 * values. RPC_SpawnScatteredFire casts short rays back onto the surface at evenly spaced points
 * along it. SpawnSingleFire then places a pooled TrailFire at each surface found, or reinforces a
 * fire of the owner's that is already nearby.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
public class ScorchHitEffect : RayHitEffect
{
    private const int FIRE_COUNT = 9;
    private const float SCATTER_RADIUS = 2.1f;
    private const float RAYCAST_DISTANCE = 2f;
    
    public override HasToReturn DoHitEffect(HitInfo hit)
    {
        Vector2 hitPoint = hit.point;
        
        // Direct hits on a player spawn nothing; fires are only laid on surfaces.
        if (hit.transform != null && hit.transform.GetComponent<Player>() != null) return HasToReturn.canContinue;
        
        ProjectileHit projectile = GetComponentInParent<ProjectileHit>();
        if (projectile == null || projectile.ownPlayer == null) return HasToReturn.canContinue;
        
        Player owner = projectile.ownPlayer;
        ScorchEffect scorchEffect = owner.GetComponent<ScorchEffect>();
        if (scorchEffect == null) return HasToReturn.canContinue;
        
        // A zero normal would make both the tangent and the ray direction zero, so world up is
        // used instead.
        Vector2 normal = hit.normal.sqrMagnitude > 0.001f ? hit.normal : Vector2.up;
        
        int seed = UnityEngine.Random.Range(0, int.MaxValue);
        // Only plain values go over the network; the receiving side looks the owner up again by
        // ID.
        NetworkingManager.RPC(typeof(ScorchHitEffect), nameof(RPC_SpawnScatteredFire),
            owner.playerID, hitPoint, normal,
            scorchEffect.GetFireDuration(), scorchEffect.GetBurnDuration(),
            scorchEffect.GetBurnDamagePerTick(), seed);
        
        // Every branch returns canContinue, leaving the rest of the hit processing to run.
        return HasToReturn.canContinue;
    }
    
    [UnboundRPC]
    public static void RPC_SpawnScatteredFire(int ownerID, Vector2 position, Vector2 normal,
        float duration, float burnDuration, float burnDamagePerTick, int seed)
    {
        // An unknown or negative ID ends the call without spawning anything.
        Player owner = FindPlayerByID(ownerID);
        if (owner == null) return;
        
        TrailFirePool.EnsureInitialized();
        
        // The normal rotated 90 degrees, giving the direction along the surface.
        Vector2 tangent = new Vector2(-normal.y, normal.x);
        
        for (int i = 0; i < FIRE_COUNT; i++)
        {
            // Offsets -4 to 4 times 0.525 spread the ray starts 2.1 units each side of the impact.
            // For a floor hit at (0,0) with normal up, rays start at y = 0.5 and cast 2 units down
            // to y = -1.5.
            int offset = i - 4;
            float spacing = 0.525f;
            Vector2 rayStart = position + tangent * (offset * spacing) + normal * 0.5f;
            
            Vector2 surfaceHit, surfaceNormal;
            // Rays that find no usable surface within range are skipped, so ledges and gaps leave
            // fewer than nine fires.
            if (!TryFindSurface(rayStart, -normal, out surfaceHit, out surfaceNormal))
                continue;
            
            // The original impact point goes in the hitPoint slot, so each scatter line is drawn
            // from the impact to its fire.
            SpawnSingleFire(owner, ownerID, position, surfaceHit, surfaceNormal, duration, burnDuration, burnDamagePerTick);
        }
    }
    
    /// <summary>
    /// Returns the first collider in the cast results that passes the filters. Triggers, players,
    /// projectiles, and objects whose own or parent name contains Fire, Flame or Scorch are
    /// skipped, so rays do not land on existing fires or bullets.
    /// </summary>
    private static bool TryFindSurface(Vector2 origin, Vector2 direction, 
        out Vector2 hitPoint, out Vector2 hitNormal)
    {
        // These defaults only matter when the method returns false, and the caller skips those
        // cases.
        hitPoint = Vector2.zero;
        hitNormal = Vector2.up;
        
        RaycastHit2D[] hits = Physics2D.RaycastAll(origin, direction, RAYCAST_DISTANCE);
        
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit2D hit = hits[i];
            
            if (hit.collider == null) continue;
            if (hit.collider.isTrigger) continue;
            if (hit.collider.GetComponent<Player>() != null) continue;
            if (hit.collider.GetComponentInParent<Player>() != null) continue;
            
            string name = hit.collider.gameObject.name;
            if (name.Contains("Fire") || name.Contains("Flame") || name.Contains("Scorch"))
                continue;
            
            if (hit.transform.parent != null)
            {
                string parentName = hit.transform.parent.gameObject.name;
                if (parentName.Contains("Fire") || parentName.Contains("Flame") || parentName.Contains("Scorch"))
                    continue;
            }
            
            if (hit.collider.GetComponent<ProjectileHit>() != null) continue;
            if (hit.collider.GetComponentInParent<ProjectileHit>() != null) continue;
            
            hitPoint = hit.point;
            hitNormal = hit.normal;
            return true;
        }
        
        return false;
    }
    
    private static void SpawnSingleFire(Player owner, int ownerID,
        Vector2 hitPoint, Vector2 position, Vector2 normal,
        float duration, float burnDuration, float burnDamagePerTick)
    {
        // Lifts the fire 0.02 off the surface so it sits just in front of it.
        Vector3 firePos = position + normal * 0.02f;
        
        ScorchScatterPool.ShowLine(hitPoint, firePos, owner);
        
        // A fire of the same owner within 0.5 units is reinforced instead of adding another, so
        // repeated hits on one spot do not pile up fires.
        TrailFire nearbyFire = TrailFire.FindNearestFire(firePos, 0.5f, ownerID);
        if (nearbyFire != null)
        {
            nearbyFire.Reinforce();
            return;
        }
        
        // Turns the fire's up axis onto the surface normal: a floor normal (0,1) gives 90 - 90 = 0
        // degrees, and a wall normal (1,0) gives -90.
        float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f;
        
        TrailFire fire = TrailFirePool.Get();
        // Pooled fires are moved to world space and reset to unit scale before they are placed.
        fire.transform.SetParent(null, false);
        fire.transform.localScale = Vector3.one;
        fire.transform.position = firePos;
        fire.transform.rotation = Quaternion.Euler(0, 0, angle);
        fire.Activate(owner, duration, burnDuration, burnDamagePerTick);
    }
    
    private static Player FindPlayerByID(int playerID)
    {
        // Searches the current players one by one; returns null for a negative ID or a missing
        // manager.
        if (playerID < 0 || PlayerManager.instance == null) return null;
        
        var players = PlayerManager.instance.players;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null && players[i].playerID == playerID)
                return players[i];
        }
        return null;
    }
}
}
