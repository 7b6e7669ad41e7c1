/*
 * Stackable card that, each time it is added or reassigned, gives the gun five extra bounces and a
 * screen-edge bounce, multiplies projectileSpeed by 1.5 and halves projectielSimulatonSpeed. A
 * BounceSplitTracker component on the player holds the stack count. That count comes from how many
 * cards titled "Bounce Split" the player holds and is clamped to 1–3. Removal subtracts the
 * bounces, recounts the cards and destroys the tracker once none remain.
 */
using System.Linq;
using DalbeVel.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils.Extensions;
using Photon.Pun;

namespace DalbeVel.Cards
{
    public class BounceSplitCard : CustomCard
    {
        public const int BOUNCES_PER_CARD = 5;
        public const float SPLIT_ANGLE = 30f;
        public const float SPLIT_PATTERN_JITTER = 12f;
        public const int MAX_SPLIT_BULLETS_PER_BOUNCE = 6;
        public const int MAX_ACTIVE_SPLIT_COPIES = 6;
        public const int MAX_SPLIT_STACKS = 3;

        public const float SPLIT_BULLET_LIFETIME = 2.0f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Marks the card as not reassignable through ModdingUtils' additional card data.
            ModdingUtils.Extensions.CardInfoExtension.GetAdditionalData(cardInfo).canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gun.projectileSpeed *= 1.5f;
            gun.projectielSimulatonSpeed *= 0.5f;
            // The new card is counted as one more than those found in currentCards, so a player
            // already holding two gets a stack count of 3.
            ApplyRuntimeState(player, gun, CountBounceSplitCards(player) + 1);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ScreenEdgeBounceHelper.Remove(gun);
            // Bounces are floored at zero, so removing the card from a gun with 3 bounces leaves
            // 0, not -2.
            gun.reflects = Mathf.Max(0, gun.reflects - BOUNCES_PER_CARD);
            BounceSplitTracker tracker = player.GetComponent<BounceSplitTracker>();
            if (tracker == null) return;

            // The stack count is recomputed from the remaining cards rather than decremented, and
            // capped at MAX_SPLIT_STACKS.
            tracker.stackCount = Mathf.Min(MAX_SPLIT_STACKS, CountBounceSplitCards(player));
            if (tracker.stackCount <= 0)
            {
                Object.Destroy(tracker);
            }
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // At least one stack is used even if the count finds no matching card.
            int stackCount = Mathf.Max(1, CountBounceSplitCards(player));
            gun.projectileSpeed *= 1.5f;
            gun.projectielSimulatonSpeed *= 0.5f;
            ApplyRuntimeState(player, gun, stackCount);
        }

        private static void ApplyRuntimeState(Player player, Gun gun, int stackCount)
        {
            if (player == null || gun == null) return;

            // Each call adds another screen-edge bounce and five reflects, so stacked cards
            // accumulate bounces: two cards give +10.
            ScreenEdgeBounceHelper.Add(gun);
            gun.reflects += BOUNCES_PER_CARD;

            BounceSplitTracker tracker = player.gameObject.GetOrAddComponent<BounceSplitTracker>();
            // Five held cards still give a stack count of 3; a count of 0 becomes 1.
            tracker.stackCount = Mathf.Clamp(stackCount, 1, MAX_SPLIT_STACKS);
        }

        private static int CountBounceSplitCards(Player player)
        {
            if (player?.data?.currentCards == null) return 0;

            // Matches by cardName, which equals the GetTitle string below, so renaming the title
            // changes what is counted.
            return player.data.currentCards.Count(card => card != null && card.cardName == "Bounce Split");
        }

        protected override string GetTitle() => "Bounce Split";

        protected override string GetDescription() => "Each bounce spawns 1 split (max 3). Splits don't bounce. Max 6 split copies.";

        protected override UnityEngine.GameObject GetCardArt() => Assets.BounceSplitArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Bounces", amount = "+5", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Bullet Speed", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = false, stat = "Projectile Speed", amount = "-50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        public override string GetModName() => "BELTAVIK";
    }
}
