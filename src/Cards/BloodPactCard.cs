/*
 * Base Blood Pact card, held at most once. It scales health by 0.95 and projectile speed by 1.5,
 * and adds a BloodPactMono to the holder. It stores its CardInfo in a static field. Removing the
 * card destroys that mono, which also drops flags other Blood Pact cards set on it.
 */
using UnityEngine;
using UnboundLib.GameModes;
using ModdingUtils;
using DalbeVel.Extensions;
using UnboundLib.Cards;
using UnboundLib;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    public class BloodPactCard : CustomCard
    {
        /// <summary>
        /// Set once in SetupCard so other code can refer to this card's CardInfo.
        /// </summary>
        internal static CardInfo card = null;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {

            cardInfo.allowMultiple = false;

            // Multipliers rather than additions: 0.95 matches the "-5%" health row and 1.5 the
            // "+50%" bullet speed row.
            statModifiers.health = 0.95f;
            gun.projectileSpeed = 1.5f;

            card = cardInfo;
        }
        public override void Callback()
        {
            // Adds ClassNameMono without setting className, unlike the Blood Pact sub-cards, which
            // set it to "Blood Pact".
            this.gameObject.GetOrAddComponent<ClassNameMono>();
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // GetOrAdd keeps a second add from creating a duplicate component.
            if (player != null)
                player.gameObject.GetOrAddComponent<BloodPactMono>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            var mono = player.GetComponent<BloodPactMono>();
            // Destroys the whole component, including the HasOverdraw flag that BPOverdrawCard
            // stores on it.
            if (mono != null) UnityEngine.Object.Destroy(mono);
        }

        protected override string GetTitle() => "Blood Pact";

        protected override string GetDescription() => "Forge a <color=#F0B36A>Blood Pact</color>: trade health for power. The marked target takes additional damage.";
        protected override GameObject GetCardArt() => Assets.BloodPactArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            // Stat rows are display text; only the health and speed rows correspond to values set
            // in SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat {
                    positive = true,
                    stat = "Target Damage",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                 },
                new CardInfoStat {
                    positive = true,
                    stat = "Bullet Speed",
                    amount = "+50%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                 },
                new CardInfoStat {
                    positive = false,
                    stat = "Health",
                    amount = "-5%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }
}
