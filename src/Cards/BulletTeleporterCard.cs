/*
 * Gives the player a BulletTeleporterMono component while the card is held and destroys it when
 * the card is removed. Adding and reassigning both go through EnsureEffect, which adds the
 * component only when none is present, so these paths never leave a player with two. The card
 * changes no stats in SetupCard.
 */
using DalbeVel.Effects;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BulletTeleporterCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only a single copy is allowed per player, which matches the one component that
            // EnsureEffect keeps.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        /// <summary>
        /// This runs again when a player's cards are reapplied; the existence check in EnsureEffect
        /// makes the repeated call harmless.
        /// </summary>
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A null player gives a null lookup, so removing the card from a missing player does
            // nothing.
            var effect = player != null ? player.GetComponent<BulletTeleporterMono>() : null;
            if (effect != null)
            {
                // UnityEngine.Object.Destroy removes only this component, not the player's
                // GameObject.
                Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player)
        {
            if (player == null) return;
            if (player.GetComponent<BulletTeleporterMono>() == null)
                player.gameObject.AddComponent<BulletTeleporterMono>();
        }

        protected override string GetTitle() => "Bullet Teleporter";
        protected override string GetDescription() => "Blocking charges your next shot: it flies twice as fast and teleports you where it hits.";
        protected override GameObject GetCardArt() => Assets.BulletTeleporterArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        /// <summary>
        /// These stat lines are display text only, because the card sets no gun stats itself.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Charged Bullet Speed", amount = "+100%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Charged Bullet Bounces", amount = "None", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "DRON";
    }
}
