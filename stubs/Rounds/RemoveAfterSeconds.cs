// Stand-in for the game ROUNDS: RemoveAfterSeconds, which destroys its GameObject after some seconds.
using UnityEngine;

public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds = 3f;

    private float counter;

    private void Update()
    {
        counter += Time.deltaTime;
        if (counter >= seconds)
        {
            Destroy(gameObject);
        }
    }
}
