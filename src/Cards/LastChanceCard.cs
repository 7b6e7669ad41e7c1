/*
 * Ties a LastChanceMono component to this single-copy card. Picking the card adds the component if
 * the player does not have one, and removing the card destroys it. Any behaviour comes from that
 * component; the class itself supplies only the title, description, art, rarity, an empty stat
 * list and the theme.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class LastChanceCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy can be held. The null check in OnAddCard still keeps the player at a
            // single component.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player.gameObject.GetComponent<LastChanceMono>() == null)
            {
                player.gameObject.AddComponent<LastChanceMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            LastChanceMono mono = player.gameObject.GetComponent<LastChanceMono>();
            if (mono != null)
            {
                Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Last Chance";
        protected override string GetDescription() => "A bullet that flies past an enemy within 3m turns around and homes in on them.";
        protected override GameObject GetCardArt() => Assets.LastChanceArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// An empty array puts no stat lines on the card.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "BELTAVIK";
    }
}
