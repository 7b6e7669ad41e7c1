// Stand-in for the Unity engine: Rigidbody2D, which keeps its velocity and is moved by it each fixed step, Joint2D and the 2D physics enums.
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1,
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = 3,
        FreezeAll = 7,
    }

    public sealed class Rigidbody2D : Component
    {
        static Rigidbody2D()
        {
            Physics2D.EnsureStepping();
        }

        private Vector2 velocityValue;

        public Vector2 velocity
        {
            get { return velocityValue; }
            set { velocityValue = value; }
        }

        // Degrees per second about z.
        public float angularVelocity { get; set; }

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public float gravityScale { get; set; } = 1f;

        public bool isKinematic { get; set; }

        public RigidbodyConstraints2D constraints { get; set; }

        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        // The body's position is its object's position (z kept).
        public Vector2 position
        {
            get
            {
                Vector3 p = transform.position;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Transform t = transform;
                t.position = new Vector3(value.x, value.y, t.position.z);
            }
        }

        internal void Advance(float dt)
        {
            if (!isKinematic)
            {
                velocityValue += Physics2D.gravity * gravityScale * dt;
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            {
                velocityValue.x = 0f;
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
            {
                velocityValue.y = 0f;
            }
            if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0)
            {
                angularVelocity = 0f;
            }
            if (velocityValue.x != 0f || velocityValue.y != 0f)
            {
                position = position + Step(velocityValue * dt);
            }
            if (angularVelocity != 0f)
            {
                transform.rotation = transform.rotation * Quaternion.Euler(0f, 0f, angularVelocity * dt);
            }
        }

        // A non-kinematic body's collider stops on the first solid collider in its step: no trigger, on no body, not ignored with it.
        private Vector2 Step(Vector2 step)
        {
            Collider2D own = isKinematic ? null : GetComponent<Collider2D>();
            if (own == null || own.isTrigger)
            {
                return step;
            }
            own.GetWorldCircle(out _, out float radius);
            foreach (RaycastHit2D hit in Physics2D.CircleCastAll(position, radius, step, step.magnitude, ~0))
            {
                if (!hit.collider.isTrigger && hit.collider.attachedRigidbody == null && !Physics2D.Ignored(own, hit.collider))
                {
                    velocityValue = Vector2.zero;
                    return step.normalized * hit.distance;
                }
            }
            return step;
        }
    }

    // The joints that tie bodies together; the mod only looks for one on a map object.
    public abstract class Joint2D : Behaviour
    {
    }
}
