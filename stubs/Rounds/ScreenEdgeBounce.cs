// Stand-in for the game ROUNDS: ScreenEdgeBounce, the part of a bullet (from the game's Target Bounce card) that bounces it off the screen's edges.
using UnityEngine;

public class ScreenEdgeBounce : MonoBehaviour
{
}
