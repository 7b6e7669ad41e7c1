/*
 * Gives the holder a HealMeMono, the component behind the card's heal-when-hurt effect. On removal
 * it destroys that component along with any HealMeRegenMono on the player. Add and reassign both
 * call EnsureEffect, which attaches the component only when it is missing, and only one copy can
 * be held.
 */
using DalbeVel.MonoBehaviors;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class HealMeCard : CustomCard
    {
        public const string CardName = "Heal me";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // With no player there are no components to remove.
            if (player == null) return;

            // The regeneration first, so that its +20 is taken back; HealMeMono never removes itself.
            var regen = player.GetComponent<HealMeRegenMono>();
            // Regeneration may not be running when the card is removed, so a missing regen
            // component is allowed.
            if (regen != null)
            {
                Object.Destroy(regen);
            }

            var effect = player.GetComponent<HealMeMono>();
            if (effect != null)
            {
                Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player)
        {
            if (player == null) return;
            // This runs on both add and reassign, and the check keeps a reassign from adding a
            // second HealMeMono.
            if (player.GetComponent<HealMeMono>() == null)
                player.gameObject.AddComponent<HealMeMono>();
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "Whenever you are hurt, regenerate until you are at full health.";
        protected override GameObject GetCardArt() => Assets.HealMeArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Regen while hurt", amount = "+20", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
        public override string GetModName() => "DRON";
    }
}
