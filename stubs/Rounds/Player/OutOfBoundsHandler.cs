// Stand-in for the game ROUNDS: OutOfBoundsHandler, which bounces a player that leaves the map back in, hurting it unless it blocks.
using System.Runtime.CompilerServices;
using UnityEngine;

public class OutOfBoundsHandler : MonoBehaviour
{
    public const float Damage = 25f;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponentInParent<CharacterData>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (data == null || data.dead || !data.playerVel.simulated || MapManager.instance == null || MapManager.instance.currentMap == null)
        {
            return;
        }
        Map map = MapManager.instance.currentMap.Map;
        Vector2 position = data.playerVel.position;
        Vector2 inside = map.ClosestPointInside(position);
        if (inside == position)
        {
            return;
        }
        Vector2 normal = (inside - position).normalized;
        bool blocking = data.block.IsBlocking();
        float force = 400f;
        if (!blocking)
        {
            data.healthHandler.CallTakeDamage(normal * Damage, position, null, null, true);
        }
        data.playerVel.position = inside;
        if (Vector2.Dot(data.playerVel.velocity, normal) < 0f)
        {
            data.playerVel.velocity = Vector2.Reflect(data.playerVel.velocity, normal) * 0.8f;
        }
        data.healthHandler.TakeForce(normal * force, ForceMode2D.Impulse, true, true);
    }
}
