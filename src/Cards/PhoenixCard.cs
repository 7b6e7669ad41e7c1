/*
 * Defines a single-copy card whose effect runs in a Phoenix20Mono on the player. SetupCard
 * registers Phoenix20Handler's hooks. Picking the card and reassigning it both make sure the
 * component exists. Removing the card clears the component's point state and then destroys it.
 */
using DalbeVel.Effects;
using DalbeVel.Patches;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class PhoenixCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // Hook registration happens during card setup, not when a player picks the card.
            Phoenix20Handler.RegisterHooks();
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        /// <summary>
        /// Reassignment goes through the same existence check as a pick. The component is recreated
        /// if it is missing and is never added twice.
        /// </summary>
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var effect = player != null ? player.GetComponent<Phoenix20Mono>() : null;
            if (effect != null)
            {
                // ClearPointState runs first, while the component is still usable; Unity's
                // Object.Destroy removes the component only at the end of the frame.
                effect.ClearPointState();
                Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player)
        {
            // A null player is ignored.
            if (player == null) return;
            if (player.GetComponent<Phoenix20Mono>() == null)
                player.gameObject.AddComponent<Phoenix20Mono>();
        }

        protected override string GetTitle() => "Phoenix";
        protected override string GetDescription() => "50% chance each point to gain an extra life.";
        protected override GameObject GetCardArt() => Assets.PhoenixArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Extra Life Chance", amount = "50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "DRON";
    }
}
