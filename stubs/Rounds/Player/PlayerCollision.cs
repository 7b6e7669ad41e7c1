// Stand-in for the game ROUNDS: PlayerCollision, what keeps a player out of the map's floor (walls can be ignored for some frames).
using UnityEngine;

public class PlayerCollision : MonoBehaviour
{
    public LayerMask mask;

    private int ignoreWallFrames;

    public void IgnoreWallForFrames(int frames)
    {
        ignoreWallFrames = Mathf.Max(ignoreWallFrames, frames);
    }

    internal bool IgnoresWalls
    {
        get { return ignoreWallFrames > 0; }
    }

    private void FixedUpdate()
    {
        if (ignoreWallFrames > 0)
        {
            ignoreWallFrames--;
        }
    }
}
