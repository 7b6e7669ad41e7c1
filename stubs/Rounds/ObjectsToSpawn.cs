// Stand-in for the game ROUNDS: ObjectsToSpawn, what a gun adds to its bullets (AddToProjectile) and spawns where they hit (effect).
using System;
using UnityEngine;

[Serializable]
public class ObjectsToSpawn
{
    // Copied onto each bullet as a child when it is fired (Gun.BulletInit).
    public GameObject AddToProjectile;
    // Spawned where the bullet hits, as an attack of the bullet's owner.
    public GameObject effect;

    public static GameObject[] SpawnObject(Transform spawnerTransform, HitInfo hit, ObjectsToSpawn objectToSpawn, HealthHandler playerHealth, int team, float damage = 55f, SpawnedAttack spawnedAttack = null, bool wasBlocked = false)
    {
        if (objectToSpawn == null || objectToSpawn.effect == null)
        {
            return new GameObject[0];
        }
        Vector3 position = hit != null ? (Vector3)hit.point : spawnerTransform.position;
        Quaternion rotation = spawnerTransform != null ? spawnerTransform.rotation : Quaternion.identity;
        GameObject spawned = UnityEngine.Object.Instantiate(objectToSpawn.effect, position, rotation);
        SpawnedAttack attack = spawned.GetComponent<SpawnedAttack>() ?? spawned.AddComponent<SpawnedAttack>();
        if (spawnedAttack != null)
        {
            attack.spawner = spawnedAttack.spawner;
        }
        spawned.SetActive(true);
        return new GameObject[] { spawned };
    }
}
