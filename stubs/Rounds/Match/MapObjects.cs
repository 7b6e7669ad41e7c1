// Stand-in for the game ROUNDS: the components that mark a map's special pieces (moving, networked, ropes, hazards, breakables, animated); none is in the stand-in's map.
using UnityEngine;

public class PhotonMapObject : MonoBehaviour
{
}

public class NetworkPhysicsObject : MonoBehaviour
{
}

public class MapObjet_Rope : MonoBehaviour
{
}

public class DamageBox : MonoBehaviour
{
}

public class DestructibleBoxDestruction : MonoBehaviour
{
}

public class CurveAnimation : MonoBehaviour
{
}
