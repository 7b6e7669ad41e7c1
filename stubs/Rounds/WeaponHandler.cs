// Stand-in for the game ROUNDS: WeaponHandler, Holding and Holdable, which link a player to the gun it holds.
using UnityEngine;

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;

    private void Awake()
    {
        if (gun == null)
        {
            gun = GetComponentInChildren<Gun>();
        }
    }
}

public class Holding : MonoBehaviour
{
    public Holdable holdable;

    private void Awake()
    {
        if (holdable == null)
        {
            holdable = GetComponentInChildren<Holdable>();
        }
    }
}

public class Holdable : MonoBehaviour
{
}
