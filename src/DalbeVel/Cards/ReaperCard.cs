/*
 * Defines a rare card that gives its holder a ReaperSoulTracker, whose TryConsumeTargetForShot and
 * CalculateRawSteal the bullet-hit patch calls. Adding the card creates or reuses the tracker,
 * raises its card count and re-initializes it with the player and gun. Removing the card lowers
 * the count and destroys the tracker once the count reaches zero. The description and stat strings
 * are display text; the steal amount itself is computed by the tracker.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ReaperCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            ReaperSoulTracker tracker = player.gameObject.GetOrAddComponent<ReaperSoulTracker>();
            // The tracker counts cards instead of just noting that one is present, so it stays
            // alive until every copy is removed. Initialize runs on each add, so the tracker
            // always holds the current player and gun.
            tracker.cardCount++;
            tracker.Initialize(player, gun);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            ReaperSoulTracker tracker = player.GetComponent<ReaperSoulTracker>();
            if (tracker == null) return;
            tracker.cardCount--;
            // At zero or below the tracker is removed, and the hit patch then returns early for
            // this player.
            if (tracker.cardCount <= 0)
                Object.Destroy(tracker);
        }

        protected override string GetTitle() => "Reaper";
        protected override string GetDescription() => "Each shot steals 15% of an enemy's current HP as max HP (once per enemy per shot). Victims keep at least 25 HP; you can steal up to 2x your max HP per point.";
        protected override GameObject GetCardArt() => Assets.ReaperArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                positive = true,
                stat = "Soul Steal",
                amount = "15%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Steal Cap",
                amount = "2x HP",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "BELTAVIK";
    }
}
