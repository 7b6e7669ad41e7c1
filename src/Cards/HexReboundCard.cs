/*
 * Marks a player as holding Hex Rebound by putting an empty HexReboundMono on them. The component
 * has no logic of its own: its presence is the whole state. Adding the card attaches it once,
 * removing the card destroys it, and only one copy can be held.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Marks a Hex Rebound holder; HexReboundSourceContext reflects enemy slows, stuns and silences off it.
    /// </summary>
    public class HexReboundMono : MonoBehaviour
    {
    }

    public class HexReboundCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A player holds only one copy, so the marker needs no count and removal can drop it
            // outright.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This guard ensures the player never carries two markers.
            if (player.gameObject.GetComponent<HexReboundMono>() == null)
            {
                player.gameObject.AddComponent<HexReboundMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            HexReboundMono mono = player.gameObject.GetComponent<HexReboundMono>();
            // A missing marker is tolerated, and removal then does nothing.
            if (mono != null)
            {
                Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Hex Rebound";
        protected override string GetDescription() => "Slows, stuns and silences from enemies are reflected back to them.";
        protected override GameObject GetCardArt() => Assets.HexReboundArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The empty array means the card shows no stat lines.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "BELTAVIK";
    }
}
