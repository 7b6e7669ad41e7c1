// Stand-in for the game ROUNDS: GameManager, whether a battle is going on.
using UnityEngine;

public class GameManager : MonoBehaviour
{
    private static GameManager current;

    public static GameManager instance
    {
        get
        {
            if (current == null)
            {
                RoundsHost.EnsureGame();
            }
            return current;
        }
    }

    public bool battleOngoing;

    private void Awake()
    {
        current = this;
    }
}
