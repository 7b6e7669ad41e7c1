// Stand-in for the game ROUNDS: Gravity, the pull that brings an airborne player down each fixed step.
using UnityEngine;

public class Gravity : MonoBehaviour
{
    // Fall acceleration in units per second squared at gravityForce 1 and stats.gravity 1.
    public const float BaseGravity = 60f;

    public float gravityForce = 1f;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void FixedUpdate()
    {
        if (data.dead || data.isGrounded || !data.playerVel.simulated)
        {
            return;
        }
        data.playerVel.velocity += Vector2.down * BaseGravity * gravityForce * data.stats.gravity * Time.fixedDeltaTime;
    }
}
