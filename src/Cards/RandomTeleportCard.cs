/*
 * Defines the single-copy Random Teleport card, whose behaviour lives in RandomTeleportMono. Both
 * adding and reassigning the card go through EnsureEffect, which attaches the component and
 * initializes it with the player and their block. Removal destroys the component.
 */
using DalbeVel.MonoBehaviours;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class RandomTeleportCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player, block);
        }

        /// <summary>
        /// Uses the same path as OnAddCard, so a reassigned card ends up with the component too.
        /// </summary>
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player, block);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Tolerates a null player by skipping the lookup, in which case there is nothing to
            // destroy.
            var effect = player != null ? player.GetComponent<RandomTeleportMono>() : null;
            if (effect != null)
            {
                Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player, Block block)
        {
            // If the player or block is null, it returns without adding anything, and the card
            // then has no effect.
            if (player == null || block == null) return;
            // Initialize runs only on a newly added component, never again on an existing one.
            if (player.GetComponent<RandomTeleportMono>() == null)
                player.gameObject.AddComponent<RandomTeleportMono>().Initialize(player, block);
        }

        protected override string GetTitle() => "Random Teleport";
        protected override string GetDescription() => "Blocking teleports you to a random free spot on screen.";
        protected override GameObject GetCardArt() => Assets.RandomTeleportArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Ability Cooldown", amount = "4s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        public override string GetModName() => "DRON";
    }
}
