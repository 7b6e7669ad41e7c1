/*
 * Keeps its player's effective block cooldown at or above a floor of 1.5 seconds plus 0.2 per
 * additional block, checked about once a second.
 */
using HarmonyLib;
using ModdingUtils.MonoBehaviours;
using UnboundLib;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class GARRALORBalanceMono : MonoBehaviour
    {
        private float updateDelay = 00.10f;
        private CardInfo[] newCards;
        private Player player;
        private float raisedFrom;
        private float raisedTo = -1f;

        private void Start()
        {
            player = GetComponent<Player>();
        }

        public void Update()
        {
            updateDelay += Time.deltaTime;

            // updateDelay starts at 0.1, so the first check comes after about 0.9 seconds and
            // later checks come every second.
            if (updateDelay < 1)
            {
                return;
            }
            float target = player.data.block.additionalBlocks * 0.2f + 1.5f;
            // A raise of the base that nothing changed since is given back first, so a short boost leaves no raise behind.
            if (player.data.block.cooldown == raisedTo)
            {
                player.data.block.cooldown = raisedFrom;
            }
            // The base is set so that (base + cdAdd) × cdMultiplier equals the target. For
            // example, with 2 additional blocks the target is 1.9; with cdMultiplier 1.5 and cdAdd
            // 0.2 the base becomes about 1.067.
            if (player.data.block.Cooldown() <= target)
            {
                // The base value before the raise is saved so the next check can restore it.
                raisedFrom = player.data.block.cooldown;
                player.data.block.cooldown = target / player.data.block.cdMultiplier - player.data.block.cdAdd;
                raisedTo = player.data.block.cooldown;
            }
            updateDelay = 0;
        }
    }
}
