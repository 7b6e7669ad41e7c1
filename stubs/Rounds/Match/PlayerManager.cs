// Stand-in for the game ROUNDS: PlayerManager, the players in the match, who is closest or in sight, and who died.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sonigon;
using UnityEngine;

public class CanSeeInfo
{
    public bool canSee;
    public Vector2 hitPoint;
    public float distance;
}

public class PlayerManager : MonoBehaviour
{
    private static PlayerManager current;

    public static PlayerManager instance
    {
        get
        {
            if (current == null)
            {
                RoundsHost.EnsureGame();
            }
            return current;
        }
    }

    public List<Player> players = new List<Player>();
    public SoundEvent[] soundCharacterSpawn = new SoundEvent[0];

    // Called with the dead player and how many players are still alive; kept when the managers are made again.
    private static Action<Player, int> PlayerDiedAction;

    private void Awake()
    {
        current = this;
    }

    public Player GetPlayerWithID(int playerID)
    {
        foreach (Player player in players)
        {
            if (player != null && player.playerID == playerID)
            {
                return player;
            }
        }
        return null;
    }

    // The closest living player to refPos (in sight of it, if needVision).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player GetClosestPlayer(Vector2 refPos, bool needVision = false)
    {
        Player closest = null;
        float best = float.MaxValue;
        foreach (Player player in players)
        {
            if (!IsAlive(player) || (needVision && !CanSeePlayer(refPos, player).canSee))
            {
                continue;
            }
            float distance = Vector2.Distance(refPos, player.data.playerVel.position);
            if (distance < best)
            {
                best = distance;
                closest = player;
            }
        }
        return closest;
    }

    // The living player in sight that is best placed ahead of refPos: distance plus the angle off forward.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player GetClosestPlayer(Vector2 refPos, Vector2 forward)
    {
        Player closest = null;
        float best = float.MaxValue;
        foreach (Player player in players)
        {
            if (!IsAlive(player) || !CanSeePlayer(refPos, player).canSee)
            {
                continue;
            }
            Vector2 to = player.data.playerVel.position - refPos;
            float score = to.magnitude + Vector2.Angle(forward, to);
            if (score < best)
            {
                best = score;
                closest = player;
            }
        }
        return closest;
    }

    // Whether a line from the point to the player crosses none of the map's solid colliders.
    public CanSeeInfo CanSeePlayer(Vector2 from, Player player)
    {
        CanSeeInfo info = new CanSeeInfo { canSee = true, hitPoint = from };
        if (player == null)
        {
            info.canSee = false;
            return info;
        }
        Vector2 to = player.data.playerVel.position;
        info.distance = Vector2.Distance(from, to);
        info.hitPoint = to;
        if (info.distance <= 0f)
        {
            return info;
        }
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(from, (to - from).normalized, info.distance))
        {
            if (hit.collider != null && !hit.collider.isTrigger && hit.collider.GetComponentInParent<Map>() != null)
            {
                info.canSee = false;
                info.hitPoint = hit.point;
                info.distance = hit.distance;
                return info;
            }
        }
        return info;
    }

    public void AddPlayerDiedAction(Action<Player, int> action)
    {
        PlayerDiedAction = (Action<Player, int>)Delegate.Combine(PlayerDiedAction, action);
    }

    internal void PlayerDied(Player player)
    {
        int alive = 0;
        foreach (Player p in players)
        {
            if (IsAlive(p))
            {
                alive++;
            }
        }
        if (PlayerDiedAction != null)
        {
            PlayerDiedAction(player, alive);
        }
    }

    // Starts or stops the players: movement and the playing flag that effects check.
    public void SetPlayersSimulated(bool simulated)
    {
        foreach (Player player in players)
        {
            if (player != null)
            {
                player.data.isPlaying = simulated;
                player.data.playerVel.simulated = simulated;
            }
        }
    }

    private static bool IsAlive(Player player)
    {
        return player != null && player.data != null && !player.data.dead && player.gameObject.activeInHierarchy;
    }
}
