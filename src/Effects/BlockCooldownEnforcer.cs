using UnityEngine;

namespace DalbeVel.Effects
{

    /// <summary>
    /// Mono that enforces block cooldown at least 1.5 seconds always.
    /// Updates every 1 second for performance.
    /// </summary>
    public class BlockCooldownEnforcer : MonoBehaviour
    {
        private const float UPDATE_INTERVAL = 1f;
        private const float MIN_COOLDOWN_TIME = 1.5f;
        private float updateTimer = 0f;
        private Player player;
        private float raisedFrom;
        private float raisedTo = -1f;

        private void Start()
        {
            player = GetComponent<Player>();
        }

        private void Update()
        {
            updateTimer += Time.deltaTime;
            if (updateTimer < UPDATE_INTERVAL) return;
            // Reset rather than decreased, so leftover time is dropped and checks fall at least
            // one interval apart.
            updateTimer = 0f;

            if (player == null || player.data == null || player.data.block == null) return;

            // Minimum block cooldown based on block count: more blocks = longer minimum cooldown
            // Add additionalBlocks * 0.2s to MIN_COOLDOWN_TIME
            float minCooldownForBlocks = player.data.block.additionalBlocks * 0.2f + MIN_COOLDOWN_TIME;

            // A raise of the base that nothing changed since is given back first, so a short boost leaves no raise behind.
            if (player.data.block.cooldown == raisedTo)
            {
                player.data.block.cooldown = raisedFrom;
            }
            if (player.data.block.Cooldown() < minCooldownForBlocks)
            {
                raisedFrom = player.data.block.cooldown;
                // Solves (base + cdAdd) × cdMultiplier = minimum for the base. For example, 2
                // additional blocks give a 1.9 s minimum, and with cdMultiplier 0.5 and cdAdd 0.2
                // the base becomes 3.6.
                player.data.block.cooldown = minCooldownForBlocks / player.data.block.cdMultiplier - player.data.block.cdAdd;
                // Remembered so the next check can tell whether anything else has changed the base
                // since the raise.
                raisedTo = player.data.block.cooldown;
            }
        }
    }

    /// <summary>
    /// Mono for Immunize card.
    /// Расширяет BlockCooldownEnforcer для наследования логики минимальной перезарядки.
    /// </summary>
    public class ImmunizeMono : BlockCooldownEnforcer
    {
    }

    /// <summary>
    /// Mono for Dominion card.
    /// Extends BlockCooldownEnforcer for inheritance of minimum cooldown logic.
    /// </summary>
    public class DominionMono : BlockCooldownEnforcer
    {
    }
}
