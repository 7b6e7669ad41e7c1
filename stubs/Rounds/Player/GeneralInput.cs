// Stand-in for the game ROUNDS: GeneralInput, what the player (or the host driving it) asks for this frame.
using UnityEngine;

public class GeneralInput : MonoBehaviour
{
    // Horizontal run direction (-1..1 on x); aim (passed on to data.aimDirection when it changes); a jump or a block asked for (cleared once used).
    public Vector3 direction;
    public Vector3 aimDirection = Vector3.right;
    public bool jumpWasPressed;
    public bool shieldWasPressed;

    private CharacterData data;
    private Vector3 lastAim;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        if (aimDirection != lastAim && aimDirection.sqrMagnitude > 0.0001f)
        {
            lastAim = aimDirection;
            data.aimDirection = aimDirection.normalized;
        }
    }
}
