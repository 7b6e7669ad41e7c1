/*
 * Gives the holder a KamikazeMono, which the card text ties to exploding on death. It also asks
 * PhoenixSurgeHelper to run its unlock and lock checks as the card comes and goes. Add and
 * reassign both run EnsureEffect, which attaches the component once and calls the unlock check.
 * Removal destroys the component and calls the lock check, but only when the last copy is going.
 */
using DalbeVel.MonoBehaviors;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class KamikazeCard : CustomCard
    {
        public const string CardName = "Kamikaze";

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
            // With a null player there is no component to remove and no lock check.
            if (player == null) return;

            // The card being removed is still counted here: lock only when it is the last one.
            if (CardCheck.Amount(player, CardName) > 1) return;

            // The component may already be gone, so a missing one is skipped.
            var effect = player.GetComponent<KamikazeMono>();
            if (effect != null)
            {
                Object.Destroy(effect);
            }

            // This runs even when no component was found, so the lock check does not depend on the
            // component being present.
            PhoenixSurgeHelper.CheckLockPhoenixSurge(player);
        }

        private static void EnsureEffect(Player player)
        {
            if (player == null) return;
            // On a reassign the component may already exist, and then no second one is added.
            if (player.GetComponent<KamikazeMono>() == null)
                player.gameObject.AddComponent<KamikazeMono>();

            // This call sits outside the if, so the unlock check runs on every add and reassign,
            // even when the component already existed.
            PhoenixSurgeHelper.CheckUnlockPhoenixSurge(player);
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "When you die, you explode.";
        protected override GameObject GetCardArt() => Assets.KamikazeArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Death Explosion Damage", amount = "200", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Explosion Range", amount = "15m", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "DRON";
    }
}
