// Stand-in for the game ROUNDS: TimeHandler, the game's frame time (the engine's; no slow motion here).
using UnityEngine;

public class TimeHandler : MonoBehaviour
{
    public static float deltaTime
    {
        get { return Time.deltaTime; }
    }
}
