// Stand-in for the game ROUNDS: Optionshandler, the player's settings (the volumes effects scale their sounds by).
using UnityEngine;

public class Optionshandler : MonoBehaviour
{
    public static float vol_Master = 1f;
    public static float vol_Sfx = 1f;
}
