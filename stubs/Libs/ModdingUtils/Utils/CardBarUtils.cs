// Replacement for ModdingUtils: Utils.CardBarUtils, the row of cards each player shows (a data holder here).
using System.Collections.Generic;
using UnboundLib.GameModes;

namespace ModdingUtils.Utils
{
    public class CardBarUtils
    {
        public static readonly CardBarUtils instance = new CardBarUtils();

        private readonly Dictionary<Player, List<CardInfo>> cardBars = new Dictionary<Player, List<CardInfo>>();
        private readonly List<KeyValuePair<Player, CardInfo>> toShow = new List<KeyValuePair<Player, CardInfo>>();

        // The card shown last for each player, at the end of a pick or a point.
        public readonly Dictionary<Player, CardInfo> shown = new Dictionary<Player, CardInfo>();

        private CardBarUtils()
        {
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, gm => ShowQueued());
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, gm => ShowQueued());
        }

        // The cards on the player's bar, in the order the player got them.
        public List<CardInfo> GetCardBar(Player player)
        {
            if (!cardBars.TryGetValue(player, out List<CardInfo> bar))
            {
                bar = new List<CardInfo>();
                cardBars[player] = bar;
            }
            return bar;
        }

        // Shows the card on the player's bar when the current phase (pick or point) ends.
        public void ShowAtEndOfPhase(Player player, CardInfo card)
        {
            toShow.Add(new KeyValuePair<Player, CardInfo>(player, card));
        }

        internal void AddToCardBar(Player player, CardInfo card)
        {
            GetCardBar(player).Add(card);
        }

        internal void ClearCardBar(Player player)
        {
            GetCardBar(player).Clear();
        }

        private System.Collections.IEnumerator ShowQueued()
        {
            foreach (KeyValuePair<Player, CardInfo> entry in toShow)
            {
                if (entry.Key != null)
                {
                    shown[entry.Key] = entry.Value;
                }
            }
            toShow.Clear();
            yield break;
        }
    }
}
