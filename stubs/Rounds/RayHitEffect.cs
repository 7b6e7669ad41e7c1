// Stand-in for the game ROUNDS: RayHitEffect, a bullet component that acts when the bullet hits, and HasToReturn, its answer.
using UnityEngine;

public enum HasToReturn
{
    canContinue,
    hasToReturn
}

public abstract class RayHitEffect : MonoBehaviour
{
    // hasToReturn keeps the bullet alive after the hit (it bounced or was otherwise taken over).
    public abstract HasToReturn DoHitEffect(HitInfo hit);
}
