// Stand-in for the game ROUNDS: FollowPlayer, which keeps a spawned effect on the player who spawned it.
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    private Player target;

    private void Start()
    {
        SpawnedAttack attack = GetComponentInParent<SpawnedAttack>();
        target = attack != null ? attack.spawner : null;
    }

    private void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.transform.position;
        }
    }
}
