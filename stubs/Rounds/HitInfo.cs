// Stand-in for the game ROUNDS: HitInfo, what a bullet hit and where.
using UnityEngine;

public class HitInfo
{
    public Vector2 point;
    public Vector2 normal;
    public Collider2D collider;
    public Transform transform;
    public Rigidbody2D rigidbody;
}
