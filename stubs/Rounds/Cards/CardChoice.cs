// Stand-in for the game ROUNDS: CardChoice, the card pool and the pick: the next title queued for the player, else a seeded random card it may take.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardChoice : MonoBehaviour
{
    private static CardChoice current;
    private static CardInfo[] pool = new CardInfo[0];
    private static readonly Dictionary<int, Queue<string>> queued = new Dictionary<int, Queue<string>>();

    // Set by the library replacements (stubs/Libs): whether the player may take the card, and how a taken card is added.
    public static Func<Player, CardInfo, bool> canPick = (player, card) => true;
    public static Action<Player, CardInfo> addCard = (player, card) =>
    {
        card.GetComponent<ApplyCardStats>().ApplyStats(player);
        player.data.currentCards.Add(card);
    };

    public bool IsPicking;
    public int pickrID = -1;

    public static CardChoice instance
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

    // Every card that can be drawn; kept across matches.
    public CardInfo[] cards
    {
        get { return pool; }
        set { pool = value ?? new CardInfo[0]; }
    }

    private void Awake()
    {
        current = this;
    }

    // The host's choice for a player's next pick, by card title.
    public void QueuePick(int playerID, string title)
    {
        Queue<string> titles;
        if (!queued.TryGetValue(playerID, out titles))
        {
            titles = new Queue<string>();
            queued[playerID] = titles;
        }
        titles.Enqueue(title);
    }

    // How many of the host's titles for the player are still to be picked.
    public int QueuedPicks(int playerID)
    {
        Queue<string> titles;
        return queued.TryGetValue(playerID, out titles) ? titles.Count : 0;
    }

    // Picks `picks` cards for the player. IsPicking and pickrID hold for a couple of frames before each card is
    // chosen, so effects waiting on the pick can set the player's blacklist first.
    public IEnumerator DoPick(int picks, int playerID, PickerType pickerType = PickerType.Team)
    {
        Player player = PlayerManager.instance.GetPlayerWithID(playerID);
        for (int i = 0; i < picks && player != null; i++)
        {
            IsPicking = true;
            pickrID = playerID;
            yield return null;
            yield return null;
            CardInfo card = Choose(player);
            if (card != null)
            {
                addCard(player, card);
            }
        }
        IsPicking = false;
        pickrID = -1;
        CardChoiceVisuals.instance.Hide();
    }

    private CardInfo Choose(Player player)
    {
        Queue<string> titles;
        if (queued.TryGetValue(player.playerID, out titles) && titles.Count > 0)
        {
            string title = titles.Dequeue();
            CardInfo titled = Array.Find(pool, card => card != null && string.Equals(card.cardName, title, StringComparison.OrdinalIgnoreCase));
            if (titled == null)
            {
                Debug.LogError("CardChoice: no card titled " + title);
                return null;
            }
            if (canPick(player, titled))
            {
                return titled;
            }
            Debug.LogError("CardChoice: player " + player.playerID + " may not take " + title);
        }
        List<CardInfo> allowed = new List<CardInfo>();
        foreach (CardInfo card in pool)
        {
            if (card != null && canPick(player, card))
            {
                allowed.Add(card);
            }
        }
        return allowed.Count == 0 ? null : allowed[UnityEngine.Random.Range(0, allowed.Count)];
    }

    // A new match forgets the titles queued for the last one.
    internal static void ClearQueue()
    {
        queued.Clear();
    }
}
