/*
 * Defines the single-copy Sun Strike card, whose behaviour lives in SunStrikeMono. On add, the
 * component is attached and initialized with the player and block only if the player doesn't
 * already have one. On remove, the component's Cleanup runs and then the component is destroyed.
 * The 10s cooldown, 2s delay and 3x damage appear only as card text here.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.MonoBehaviors;

namespace DalbeVel.Cards
{
    public class SunStrikeCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Initialize hooks the block, the cooldown UI and the point hooks: once per mono.
            if (player.gameObject.GetComponent<SunStrikeMono>() != null)
            {
                // Returning here keeps Initialize from running a second time on a player who
                // already has the component.
                return;
            }

            SunStrikeMono mono = player.gameObject.AddComponent<SunStrikeMono>();
            // Initialize must come right after AddComponent; the component has no player or block
            // until it runs.
            mono.Initialize(player, block);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SunStrikeMono mono = player.GetComponent<SunStrikeMono>();
            if (mono != null)
            {
                // Cleanup runs before Destroy, so whatever Initialize attached is undone while the
                // component still exists.
                mono.Cleanup();
                Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Sun Strike";
        protected override string GetDescription() => "Block to mark the spot you aim at. 2s later a sun beam strikes it, dealing 3x your bullet damage within 2m.";
        protected override GameObject GetCardArt() => Assets.SunStrikeArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                // Display only; the 10s cooldown is marked as a negative stat.
                positive = false,
                stat = "Ability Cooldown",
                amount = "10s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "BELTAVIK";
    }
}
