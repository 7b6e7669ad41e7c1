// Stand-in for the game ROUNDS: ProjectileHitSurface, a collider's say on whether a bullet that reaches it stops there.
using UnityEngine;

public abstract class ProjectileHitSurface : MonoBehaviour
{
    public enum HasToStop
    {
        HasToStop,
        CanKeepGoing
    }

    public abstract HasToStop HitSurface(HitInfo hit, GameObject projectile);
}
