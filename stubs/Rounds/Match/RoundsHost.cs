// Stand-in for the game ROUNDS: RoundsHost, the host's entry: the game's managers, a new match, and players built as the game's prefab is.
using UnityEngine;

public static class RoundsHost
{
    private static GameObject game;

    static RoundsHost()
    {
        Engine.Cleared += OnCleared;
    }

    // Managers asked for while Engine.Clear ran (by an OnDestroy) are left outside the cleared scene: drop them.
    private static void OnCleared()
    {
        if (game != null)
        {
            Object.DestroyImmediate(game);
        }
        game = null;
    }

    // The game's scene always holds its managers; they are made again after Engine.Clear().
    internal static void EnsureGame()
    {
        if (game != null)
        {
            return;
        }
        game = new GameObject("Game");
        Object.DontDestroyOnLoad(game);
        game.AddComponent<GameManager>();
        game.AddComponent<PlayerManager>();
        game.AddComponent<MapManager>();
        game.AddComponent<CardChoice>();
        game.AddComponent<CardChoiceVisuals>();

        GameObject camera = new GameObject("MainCamera");
        camera.tag = "MainCamera";
        camera.transform.SetParent(game.transform, false);
        camera.transform.position = new Vector3(0f, 0f, -100f);
        camera.AddComponent<Camera>().orthographicSize = 20f;
        camera.AddComponent<MainCam>();
        GameCards.Load();
    }

    // Clears the players and the bullets, and makes the map.
    public static void NewMatch()
    {
        EnsureGame();
        foreach (Player player in PlayerManager.instance.players.ToArray())
        {
            if (player != null)
            {
                Object.DestroyImmediate(player.gameObject);
            }
        }
        PlayerManager.instance.players.Clear();
        foreach (ProjectileHit bullet in Object.FindObjectsOfType<ProjectileHit>())
        {
            Object.DestroyImmediate(bullet.gameObject);
        }
        MapManager.instance.LoadLevel();
        CardChoice.ClearQueue();
        CardChoice.instance.IsPicking = false;
        CardChoice.instance.pickrID = -1;
        GameManager.instance.battleOngoing = false;
    }

    // A player of the team, standing on the map's floor on its team's side and facing the middle.
    public static Player SpawnPlayer(int teamID)
    {
        EnsureGame();
        if (MapManager.instance.currentMap == null || MapManager.instance.currentMap.Map == null)
        {
            MapManager.instance.LoadLevel();
        }
        int playerID = 0;
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p != null && p.playerID >= playerID)
            {
                playerID = p.playerID + 1;
            }
        }
        float side = teamID % 2 == 0 ? -1f : 1f;

        GameObject root = new GameObject("Player " + playerID);
        root.SetActive(false);
        root.layer = LayerMask.NameToLayer("Player");
        root.transform.position = new Vector3(side * (8f + 4f * (teamID / 2)), -8.5f, 0f);

        root.AddComponent<Photon.Pun.PhotonView>();
        Player player = root.AddComponent<Player>();
        player.playerID = playerID;
        player.teamID = teamID;
        CharacterData data = root.AddComponent<CharacterData>();
        root.AddComponent<HealthHandler>();
        root.AddComponent<CharacterStatModifiers>();
        root.AddComponent<Block>();
        root.AddComponent<PlayerVelocity>();
        root.AddComponent<Gravity>();
        root.AddComponent<GeneralInput>().aimDirection = new Vector3(-side, 0f, 0f);
        StunHandler stun = root.AddComponent<StunHandler>();
        SilenceHandler silence = root.AddComponent<SilenceHandler>();
        root.AddComponent<DamageOverTime>();
        root.AddComponent<PlayerCollision>().mask = LayerMask.GetMask("Default");
        root.AddComponent<OutOfBoundsHandler>();
        root.AddComponent<CircleCollider2D>().radius = 0.5f;
        Child(root, "WobblePosition").AddComponent<PlayerWobblePosition>();
        stun.codeAnim = Child(root, "StunVisual").AddComponent<CodeAnimation>();
        silence.codeAnim = Child(root, "SilenceVisual").AddComponent<CodeAnimation>();

        GameObject arm = Child(root, "WeaponHandler");
        WeaponHandler weaponHandler = arm.AddComponent<WeaponHandler>();
        GameObject gunObject = Child(arm, "Gun");
        Gun gun = gunObject.AddComponent<Gun>();
        gun.player = player;
        Child(gunObject, "Ammo").AddComponent<GunAmmo>();
        weaponHandler.gun = gun;
        root.AddComponent<Holding>().holdable = gunObject.AddComponent<Holdable>();

        data.isPlaying = true;
        data.aimDirection = new Vector3(-side, 0f, 0f);
        root.SetActive(true);
        data.block.ResetCD(false);
        PlayerManager.instance.players.Add(player);
        return player;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
