// Stand-in for the game ROUNDS: Player, a player's identity (id, team) and its full reset between matches.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    public PlayerSkin GetTeamColors()
    {
        return PlayerSkinBank.GetPlayerSkinColors(teamID);
    }

    // Back to the base player: no cards, base stats, gun and block, full health, alive.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FullReset()
    {
        data.currentCards.Clear();
        data.stats.ResetStats();
        if (data.weaponHandler != null && data.weaponHandler.gun != null)
        {
            data.weaponHandler.gun.ResetStats();
        }
        data.block.ResetStats();
        data.healthHandler.Revive(true);
    }
}
