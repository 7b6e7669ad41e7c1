/*
 * Defines the single-copy Swap Strike card, whose behaviour lives in SwapStrikeMono. Adding the
 * card attaches that component if the player doesn't already have one, and removing the card
 * destroys it. The card shows no stat lines, and the charged shot, double speed and position swap
 * are described only in the card text.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class SwapStrikeCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Single copy, so there is no stack count; one component covers the card.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The presence check keeps a repeated add from attaching a second component.
            if (player.gameObject.GetComponent<SwapStrikeMono>() == null)
            {
                player.gameObject.AddComponent<SwapStrikeMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SwapStrikeMono mono = player.gameObject.GetComponent<SwapStrikeMono>();
            if (mono != null)
            {
                // Destroying the component is all that removal does; nothing else is reset here.
                Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Swap Strike";
        protected override string GetDescription() => "Block to charge your next shot. It flies twice as fast and swaps your place with the player it hits.";
        protected override GameObject GetCardArt() => Assets.SwapStrikeArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// An empty array, so the card shows no stat lines.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        public override string GetModName() => "BELTAVIK";
    }
}
