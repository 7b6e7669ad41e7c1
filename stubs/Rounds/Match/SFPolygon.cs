// Stand-in for the game ROUNDS: SFPolygon, the shadow-casting outline of a map piece (no shadows are drawn).
using UnityEngine;

public class SFPolygon : MonoBehaviour
{
}
