// Stand-in for the game ROUNDS: SpawnObjects, a component that spawns its objects where it stands when it starts.
using UnityEngine;

public class SpawnObjects : MonoBehaviour
{
    public GameObject[] objectToSpawn = new GameObject[0];

    private void Start()
    {
        SpawnedAttack own = GetComponentInParent<SpawnedAttack>();
        foreach (GameObject o in objectToSpawn)
        {
            if (o == null)
            {
                continue;
            }
            GameObject spawned = Instantiate(o, transform.position, transform.rotation);
            if (own != null)
            {
                SpawnedAttack attack = spawned.GetComponent<SpawnedAttack>() ?? spawned.AddComponent<SpawnedAttack>();
                attack.spawner = own.spawner;
            }
            spawned.SetActive(true);
        }
    }
}
