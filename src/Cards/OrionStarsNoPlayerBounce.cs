using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Звезда Orion Stars отскакивает только от стен: попадание в игрока завершает пулю,
    /// даже если у неё ещё остались отскоки RayHitReflect.
    /// </summary>
    public class OrionStarsNoPlayerBounce : RayHitEffect
    {
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (hit == null || hit.transform == null)
                return HasToReturn.canContinue;

            if (hit.transform.GetComponentInParent<Player>() == null)
                return HasToReturn.canContinue;

            Destroy(gameObject);
            return HasToReturn.canContinue;
        }
    }
}
