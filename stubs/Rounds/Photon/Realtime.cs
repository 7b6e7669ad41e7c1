// Stand-in for Photon Realtime (offline): the local client as a Photon player.
namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; }

        public bool IsLocal { get; }

        public string NickName { get; set; } = "Player";
    }
}
