// Stand-in for the game ROUNDS: PickerType, whether a pick is made for a team or for one player.
public enum PickerType
{
    Team,
    Player
}
