// Stand-in for the game ROUNDS: Explosion, which damages and pushes the players within its range once, when it starts.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public float damage = 55f;
    public float force = 2000f;
    public float range = 3f;
    public Action<Damagable, float> hitPlayerAction;

    private void Start()
    {
        Explode();
    }

    // Each living player within range (scaled with the object) takes damage and force, less toward the edge.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Explode()
    {
        if (PlayerManager.instance == null)
        {
            return;
        }
        SpawnedAttack attack = GetComponent<SpawnedAttack>();
        Player owner = attack != null ? attack.spawner : null;
        float radius = range * Mathf.Abs(transform.localScale.x);
        Vector2 center = transform.position;
        foreach (Player p in PlayerManager.instance.players.ToArray())
        {
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null)
            {
                continue;
            }
            Vector2 offset = (Vector2)p.transform.position - center;
            float distance = offset.magnitude;
            if (distance > radius)
            {
                continue;
            }
            float falloff = radius > 0f ? 1f - 0.5f * (distance / radius) : 1f;
            Vector2 dir = distance > 0.0001f ? offset / distance : Vector2.up;
            p.data.healthHandler.CallTakeDamage(dir * (damage * falloff), center, gameObject, owner, true);
            p.data.healthHandler.TakeForce(dir * (force * falloff), ForceMode2D.Impulse);
            hitPlayerAction?.Invoke(p.data.healthHandler, falloff);
        }
    }
}
