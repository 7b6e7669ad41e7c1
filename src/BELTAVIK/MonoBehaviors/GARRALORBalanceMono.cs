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

        private void Start()
        {
            player = GetComponent<Player>();
        }

        public void Update()
        {
            updateDelay += Time.deltaTime;

            if (updateDelay < 1)
            {
                return;
            }
            float target = (float)(player.data.block.additionalBlocks * 0.2f + 1.5f);
            if (player.data.block.Cooldown() <= target)
            {
                player.data.block.cooldown = target / player.data.block.cdMultiplier - player.data.block.cdAdd;
            }
            updateDelay = 0;
        }
    }
}
