/*
 * Sets a per-player flag in NothingTimerManager while the card is held. When the card is first
 * taken, it also converts the Nothing cards the player already holds into All. Reassignment only
 * sets the flag again, without a conversion pass, and removal clears the flag.
 */
using DalbeVel.Effects;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ItBecomesAllCard : CustomCard
    {
        public const string CardName = "It Becomes All";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // With a null player there is nothing to flag.
            if (player == null) return;

            // By the card text, the flag covers the Nothing cards taken later, and the next call
            // handles the ones already held.
            NothingTimerManager.SetHasItBecomesAll(player, true);
            NothingTimerManager.TransformAllNothingsToAll(player);
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            // Reassignment sets only the flag and runs no conversion pass.
            NothingTimerManager.SetHasItBecomesAll(player, true);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            // Only the flag is cleared here; cards already turned into All are left as they are.
            NothingTimerManager.SetHasItBecomesAll(player, false);
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "Every Nothing you hold, and every one you take, becomes All.";
        protected override GameObject GetCardArt() => Assets.ItBecomesAllArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            // The empty array means the card shows no stat lines.
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string GetModName() => "IS";
    }
}
