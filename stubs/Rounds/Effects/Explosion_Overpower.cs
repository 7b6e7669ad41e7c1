// Stand-in for the game ROUNDS: Explosion_Overpower, the Overpower card's blast, whose damage is a share of its owner's max health.
using UnityEngine;

public class Explosion_Overpower : MonoBehaviour
{
    public float dmgPerMaxHP = 0.5f;

    private void Awake()
    {
        Explosion explosion = GetComponent<Explosion>();
        SpawnedAttack attack = GetComponentInParent<SpawnedAttack>();
        if (explosion != null && attack != null && attack.spawner != null && attack.spawner.data != null)
        {
            explosion.damage = attack.spawner.data.maxHealth * dmgPerMaxHP;
        }
    }
}
