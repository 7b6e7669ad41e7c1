// Replacement for ModdingUtils: what the library adds to the game's picking (which cards a player may take, how a pick is given).
using System.Runtime.CompilerServices;

namespace ModdingUtils
{
    internal static class PickingHooks
    {
        // The game stand-in cannot see this assembly, so CardChoice asks through these two hooks.
#pragma warning disable CA2255 // the library sets itself up when its assembly loads, as the plugin system would
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            CardChoice.canPick = (player, card) => Utils.Cards.instance.PlayerIsAllowedCard(player, card);
            CardChoice.addCard = (player, card) => Utils.Cards.instance.AddCardToPlayer(player, card, false, "", 0f, 0f, true);
        }
    }
}
