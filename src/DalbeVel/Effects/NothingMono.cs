/*
 * Once per second, reads the player's Nothing timers from NothingTimerManager. When the oldest has
 * run for 600 seconds, it becomes an All card if HasItBecomesAll holds, and a Something card
 * otherwise. The component removes itself once no timers remain.
 */
using UnityEngine;
using DalbeVel.Cards;

namespace DalbeVel.Effects
{
    public class NothingMono : MonoBehaviour
    {
        private readonly float updateDelay = 1f;
        private Player player;
        private float lastCheckTime;

        public void Start()
        {
            player = GetComponent<Player>();
            lastCheckTime = Time.time;
        }

        public void Update()
        {
            if (Time.time < lastCheckTime + updateDelay) return;
            
            lastCheckTime = Time.time;

            if (player == null)
            {
                player = GetComponent<Player>();
                // The player is looked up again on later checks in case it was missing at Start.
                if (player == null) return;
            }

            int timerCount = NothingTimerManager.GetTimerCount(player);
            if (timerCount == 0)
            {
                Destroy(this);
                return;
            }

            float elapsed = NothingTimerManager.GetOldestTimerElapsed(player);
            // A negative elapsed value leads to no action until the next check.
            if (elapsed < 0f) return;

            if (elapsed >= 600f)
            {
                string targetCard = NothingTimerManager.HasItBecomesAll(player) ? "All" : "Something";
                NothingTimerManager.TransformOldestNothing(player, targetCard);
            }
        }

        private void OnDestroy()
        {
            DalbeVel.Log("[NothingMono] Destroyed for player " + (player != null ? player.playerID.ToString() : "null"));
        }
    }
}
