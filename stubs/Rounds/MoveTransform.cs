// Stand-in for the game ROUNDS: MoveTransform, which flies a bullet each frame (velocity, gravity, drag, forces).
using UnityEngine;

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public float gravity = Gun.BaseBulletGravity;
    public float drag;
    public float dragMinSpeed = 1f;
    public float multiplier = 1f;
    // Gravity acts while this is 0; effects lower it to float and raise it back.
    public int simulateGravity;
    public Vector3 localForce;
    public Vector3 worldForce;
    public bool DontRunStart;
    public float distanceTravelled;

    private void Start()
    {
        if (!DontRunStart && velocity.sqrMagnitude < 0.0001f)
        {
            velocity = transform.forward * Gun.BaseBulletSpeed;
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime * multiplier;
        if (dt <= 0f)
        {
            return;
        }
        if (simulateGravity == 0)
        {
            velocity += Vector3.down * (gravity * dt);
        }
        velocity += (worldForce + transform.TransformDirection(localForce)) * dt;
        float speed = velocity.magnitude;
        if (drag > 0f && speed > dragMinSpeed)
        {
            velocity = velocity / speed * Mathf.Max(dragMinSpeed, speed - drag * speed * dt);
        }
        velocity.z = 0f;
        Vector3 step = velocity * dt;
        transform.position += step;
        distanceTravelled += step.magnitude;
        if (velocity.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
        }
    }
}
