// Stand-in for the game ROUNDS: BounceEffectRetarget, which turns a bullet toward the nearest other player each time it bounces.
using System.Runtime.CompilerServices;
using UnityEngine;

public class BounceEffectRetarget : RayHitEffect
{
    public override HasToReturn DoHitEffect(HitInfo hit)
    {
        ProjectileHit projectile = GetComponentInParent<ProjectileHit>();
        MoveTransform move = GetComponentInParent<MoveTransform>();
        // Only right after a bounce (RayHitReflect runs before this and resets sinceReflect).
        if (projectile == null || move == null || projectile.sinceReflect > 0f)
        {
            return HasToReturn.canContinue;
        }
        Player target = FindTarget(hit);
        if (target != null)
        {
            Vector3 toTarget = target.transform.position - move.transform.position;
            toTarget.z = 0f;
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                move.velocity = toTarget.normalized * move.velocity.magnitude;
                move.transform.rotation = Quaternion.LookRotation(move.velocity, Vector3.up);
            }
        }
        return HasToReturn.canContinue;
    }

    // The living player nearest the bounce point, other than the bullet's owner.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Player FindTarget(HitInfo hit)
    {
        if (PlayerManager.instance == null)
        {
            return null;
        }
        ProjectileHit projectile = GetComponentInParent<ProjectileHit>();
        Player owner = projectile != null ? projectile.ownPlayer : null;
        Player best = null;
        float bestDistance = float.MaxValue;
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p == null || p == owner || p.data == null || p.data.dead)
            {
                continue;
            }
            float d = Vector2.Distance(hit.point, p.transform.position);
            if (d < bestDistance)
            {
                bestDistance = d;
                best = p;
            }
        }
        return best;
    }
}
