// Stand-in for the game ROUNDS: ProjectilesToSpawn, the bullet a gun fires, and the game's basic bullet prefab.
using System;
using Photon.Pun;
using UnityEngine;

[Serializable]
public class ProjectilesToSpawn
{
    public const string BulletPrefabName = "Bullet_Base";

    private static GameObject bulletPrefab;

    public GameObject objectToSpawn;

    // The game's bullet: inactive, so it never moves itself; Gun copies it for each shot. Made again after Engine.Clear.
    public static GameObject BulletPrefab()
    {
        if (bulletPrefab == null)
        {
            GameObject go = new GameObject(BulletPrefabName);
            go.SetActive(false);
            go.tag = "Bullet";
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<PhotonView>();
            go.AddComponent<MoveTransform>();
            go.AddComponent<ProjectileHit>();
            go.AddComponent<SpawnedAttack>();
            go.AddComponent<RayHitReflect>();
            go.AddComponent<RayCastTrail>();
            TrailRenderer trail = go.AddComponent<TrailRenderer>();
            trail.time = 0.1f;
            trail.startWidth = 0.2f;
            trail.endWidth = 0f;
            go.AddComponent<SetTeamColor>();
            bulletPrefab = go;
            PhotonNetwork.RegisterPrefab(go);
        }
        return bulletPrefab;
    }
}
