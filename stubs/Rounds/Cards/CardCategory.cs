// Stand-in for the game ROUNDS: CardCategory, a named tag that cards carry and players may blacklist.
using UnityEngine;

public class CardCategory : ScriptableObject
{
}
