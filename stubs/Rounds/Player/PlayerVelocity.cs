// Stand-in for the game ROUNDS: PlayerVelocity, the player's own body: run, jump, forces and landing on the map, each fixed step.
using UnityEngine;

public class PlayerVelocity : MonoBehaviour
{
    // Run speed and jump speed in units per second at movementSpeed 1 and jump 1. velocity.x approaches its target by a
    // share of the difference each second (10 on the ground, 4 in the air, 2 toward 0 when stunned: 100, 40 and 20 u/s²
    // off run speed), so a steady force leaves a steady drift of force / share.
    public const float BaseSpeed = 10f;
    public const float BaseJump = 22f;

    internal Vector2 velocity;
    internal bool simulated = true;
    public float mass = 100f;

    private CharacterData data;
    private PlayerCollision collision;
    private int jumpsLeft;

    public Vector2 position
    {
        get { return transform.position; }
        set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
    }

    private void Awake()
    {
        data = GetComponent<CharacterData>();
        collision = GetComponent<PlayerCollision>();
    }

    // Impulse changes the velocity at once; Force over this fixed step. forceIgnoreMass moves every player as a base-mass one.
    internal void AddForce(Vector2 force, ForceMode2D forceMode, bool forceIgnoreMass)
    {
        Vector2 change = force / (forceIgnoreMass ? 100f : mass);
        if (forceMode == ForceMode2D.Force)
        {
            change *= Time.fixedDeltaTime;
        }
        velocity += change;
        if (change.y > 0f)
        {
            data.isGrounded = false;
        }
    }

    private void FixedUpdate()
    {
        if (!simulated || data.dead)
        {
            return;
        }
        float dt = Time.fixedDeltaTime;
        if (!data.isStunned)
        {
            float target = data.input.direction.x * BaseSpeed * data.stats.movementSpeed * (1f - data.stats.slow);
            velocity.x += (target - velocity.x) * (data.isGrounded ? 10f : 4f) * dt;
            if (data.input.jumpWasPressed)
            {
                data.input.jumpWasPressed = false;
                Jump();
            }
        }
        else
        {
            velocity.x -= velocity.x * 2f * dt;
        }

        Vector2 to = position + velocity * dt;
        if (collision == null || !collision.IgnoresWalls)
        {
            to = Collide(to);
        }
        position = to;
        if (!data.isGrounded)
        {
            data.sinceGrounded += dt;
        }
    }

    private void Jump()
    {
        if (!data.isGrounded)
        {
            if (jumpsLeft <= 0)
            {
                return;
            }
            jumpsLeft--;
        }
        velocity.y = BaseJump * data.stats.jump;
        data.isGrounded = false;
    }

    // Keeps the player's circle out of the map's solid colliders: lands on tops, stops under bottoms and at sides.
    private Vector2 Collide(Vector2 to)
    {
        float r = 0.5f * transform.localScale.x;
        Transform ground = null;
        foreach (Collider2D c in Physics2D.OverlapCircleAll(to, r))
        {
            if (!IsSolid(c))
            {
                continue;
            }
            Bounds b = c.bounds;
            float penX = Mathf.Min(to.x + r - b.min.x, b.max.x - (to.x - r));
            float penY = Mathf.Min(to.y + r - b.min.y, b.max.y - (to.y - r));
            if (penY <= penX)
            {
                if (to.y >= b.center.y)
                {
                    to.y = b.max.y + r;
                    if (velocity.y <= 0f)
                    {
                        velocity.y = 0f;
                        ground = c.transform;
                    }
                }
                else
                {
                    to.y = b.min.y - r;
                    velocity.y = Mathf.Min(velocity.y, 0f);
                }
            }
            else
            {
                to.x = to.x < b.center.x ? b.min.x - r : b.max.x + r;
                velocity.x = 0f;
            }
        }
        if (ground == null && velocity.y <= 0f)
        {
            foreach (Collider2D c in Physics2D.OverlapCircleAll(to + Vector2.down * 0.05f, r))
            {
                if (IsSolid(c) && to.y - r >= c.bounds.max.y - 0.06f)
                {
                    ground = c.transform;
                }
            }
        }
        if (ground != null)
        {
            jumpsLeft = data.stats.numberOfJumps;
            data.TouchGround(new Vector3(to.x, to.y - r, 0f), Vector3.up, ground);
        }
        else
        {
            data.isGrounded = false;
        }
        return to;
    }

    private bool IsSolid(Collider2D c)
    {
        return c != null && !c.isTrigger && c.GetComponentInParent<Player>() == null && c.GetComponentInParent<Map>() != null;
    }
}
