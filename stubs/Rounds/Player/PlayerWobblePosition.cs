// Stand-in for the game ROUNDS: PlayerWobblePosition, the child of a player that its visuals (and UI over it) hang from.
using UnityEngine;

public class PlayerWobblePosition : MonoBehaviour
{
}
