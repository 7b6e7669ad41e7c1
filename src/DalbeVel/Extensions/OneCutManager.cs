/*
 * Resets oneCutPending to 0 in every player's additional stats data. Players with missing data or
 * stats are skipped, and nothing happens when there is no player manager or player list.
 */
using DalbeVel.Extensions;

namespace DalbeVel.Patches
{
    public static class OneCutManager
    {
        public static void Reset()
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null)
            {
                return;
            }

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player == null || player.data == null || player.data.stats == null)
                {
                    continue;
                }

                player.data.stats.GetAdditionalData().oneCutPending = 0;
            }
        }
    }
}
