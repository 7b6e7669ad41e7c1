// Stand-in for the game ROUNDS: SpawnedAttack, which tells whose attack a bullet or spawned effect is.
using UnityEngine;

public class SpawnedAttack : MonoBehaviour
{
    public Player spawner;

    // Colours the attack: its bullet colour and its line, trail and sprite renderers.
    public void SetColor(Color color)
    {
        ProjectileHit hit = GetComponent<ProjectileHit>();
        if (hit != null)
        {
            hit.projectileColor = color;
        }
        foreach (LineRenderer line in GetComponentsInChildren<LineRenderer>())
        {
            line.startColor = color;
            line.endColor = color;
        }
        foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
        {
            trail.startColor = color;
            trail.endColor = color;
        }
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.color = color;
        }
    }
}
