// Replacement for UnboundLib: IGameModeHandler, the game mode that the hooks receive.
namespace UnboundLib.GameModes
{
    // The mod only passes the handler through; it reads nothing from it.
    public interface IGameModeHandler
    {
    }

    // The one game mode of an offline match.
    internal sealed class OfflineGameModeHandler : IGameModeHandler
    {
    }
}
