// Stand-in for the game ROUNDS: PlayerSkin and PlayerSkinBank, the colour of each team.
using UnityEngine;

public class PlayerSkin
{
    public Color color;
}

public static class PlayerSkinBank
{
    private static readonly PlayerSkin[] skins =
    {
        new PlayerSkin { color = new Color(1f, 0.5f, 0.2f, 1f) },
        new PlayerSkin { color = new Color(0.2f, 0.5f, 1f, 1f) },
        new PlayerSkin { color = new Color(0.9f, 0.2f, 0.2f, 1f) },
        new PlayerSkin { color = new Color(0.3f, 0.85f, 0.3f, 1f) }
    };

    public static PlayerSkin GetPlayerSkinColors(int team)
    {
        return skins[Mathf.Abs(team) % skins.Length];
    }
}
