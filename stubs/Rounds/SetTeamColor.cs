// Stand-in for the game ROUNDS: SetTeamColor, which paints a bullet's (or effect's) renderers in its owner's team colour.
using UnityEngine;

public class SetTeamColor : MonoBehaviour
{
    // Runs in LateUpdate of the first frame, so effects added to the bullet can turn it off first.
    private bool done;

    private void LateUpdate()
    {
        if (done)
        {
            return;
        }
        done = true;
        SpawnedAttack attack = GetComponentInParent<SpawnedAttack>();
        if (attack == null || attack.spawner == null)
        {
            return;
        }
        Color color = attack.spawner.GetTeamColors().color;
        foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
        {
            trail.startColor = color;
            trail.endColor = new Color(color.r, color.g, color.b, 0f);
        }
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.color = color;
        }
    }
}
