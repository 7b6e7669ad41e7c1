/*
 * Defines a single-copy card that lengthens the decay stat by 2 seconds, adds 5 life regeneration
 * while held and attaches a VengefulSparkEffect to its holder. The regeneration is added in
 * OnAddCard and subtracted in OnRemoveCard, so those two must stay paired. Reassigning only makes
 * sure the effect exists and initializes it again, without touching regeneration.
 */
using DalbeVel.MonoBehaviors;
using UnboundLib.Cards;
using UnityEngine;
using UnboundLib;
using ModdingUtils.Extensions;

namespace DalbeVel.Cards
{
    public class VengefulSparkCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.GetAdditionalData().canBeReassigned = false;

            // This adds 2 seconds to the time over which damage is spread, which is the "Decay
            // +2s" listed in GetStats.
            statModifiers.secondsToTakeDamageOver += 2;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The +5 is undone by the matching -5 in OnRemoveCard. Reassigning skips it, so the
            // bonus is not added twice.
            health.regeneration += 5f;
            EnsureEffect(player);
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This reverses the +5 from OnAddCard. The effect component is then removed if
            // present.
            health.regeneration -= 5f;
            
            var effect = player.gameObject.GetComponent<VengefulSparkEffect>();
            if (effect != null)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player)
        {
            if (player == null) return;
            // GetOrAddComponent reuses an existing effect, so repeated calls keep a single
            // component, and Initialize runs on every call.
            var effect = player.gameObject.GetOrAddComponent<VengefulSparkEffect>();
            effect.Initialize();
        }

        protected override string GetTitle() => "Vengeful Spark";

        /// <summary>
        /// The format {30:0} renders as "30", giving "30% damage".
        /// </summary>
        protected override string GetDescription() =>
            $"When hit, fires a copy of the attacker's bullet back at {30:0}% damage.";

        protected override GameObject GetCardArt() => Assets.VengefulSparkArt;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardInfoStat[] GetStats() =>
        [
            new()
            {
                positive = true,
                stat = "Life Regen",
                amount = "+5",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new()
            {
                positive = true,
                stat = "Decay",
                amount = "+2s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new()
            {
                positive = true,
                stat = "Heal Effects",
                amount = "+10%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new()
            {
                positive = false,
                stat = "Ability Cooldown",
                amount = "0.5s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        ];

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.DefensiveBlue;

        public override string GetModName() => "BELTAVIK";
    }
}
