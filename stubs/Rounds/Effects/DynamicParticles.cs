// Stand-in for the game ROUNDS: DynamicParticles, the bullet-hit sparks, kept as a count and the last hit (no drawing here).
using UnityEngine;

public class DynamicParticles : MonoBehaviour
{
    private static DynamicParticles current;

    public int hitsPlayed;
    public Vector2 lastHitPoint;
    public Color lastHitColor;

    public static DynamicParticles instance
    {
        get
        {
            if (current == null)
            {
                GameObject go = new GameObject("DynamicParticles");
                DontDestroyOnLoad(go);
                current = go.AddComponent<DynamicParticles>();
            }
            return current;
        }
    }

    public void PlayBulletHit(float damage, Transform spawnerTransform, HitInfo hit, Color projectileColor)
    {
        hitsPlayed++;
        lastHitPoint = hit != null ? hit.point : (Vector2)spawnerTransform.position;
        lastHitColor = projectileColor;
    }
}
