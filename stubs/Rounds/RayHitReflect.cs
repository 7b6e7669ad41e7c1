// Stand-in for the game ROUNDS: RayHitReflect, which bounces a bullet off walls and the map's edges while bounces remain.
using System;
using UnityEngine;

public class RayHitReflect : RayHitEffect
{
    // Bounces left.
    public int reflects;
    public float dmgM = 1f;
    public float speedM = 1f;
    public Action<HitInfo> reflectAction;

    public override HasToReturn DoHitEffect(HitInfo hit)
    {
        if (hit.transform != null && hit.transform.GetComponentInParent<Player>() != null)
        {
            return HasToReturn.canContinue;
        }
        if (reflects <= 0)
        {
            return HasToReturn.canContinue;
        }
        reflects--;
        Vector2 normal = hit.normal.sqrMagnitude > 0.0001f ? hit.normal.normalized : Vector2.up;
        MoveTransform move = GetComponent<MoveTransform>();
        if (move != null)
        {
            Vector2 v = move.velocity;
            move.velocity = (Vector3)(Vector2.Reflect(v, normal) * speedM);
            if (move.velocity.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(move.velocity, Vector3.up);
            }
        }
        transform.position = (Vector3)(hit.point + normal * 0.05f);
        ProjectileHit projectile = GetComponent<ProjectileHit>();
        if (projectile != null)
        {
            projectile.damage *= dmgM;
            projectile.sinceReflect = 0f;
            projectile.RemoveOwnPlayerFromPlayersHit();
        }
        reflectAction?.Invoke(hit);
        return HasToReturn.hasToReturn;
    }
}
