/*
 * Defines a common card that raises health by 30% through the card's stat holder and cuts friendly
 * bullet damage through a per-player component. OnAddCard applies the cut and OnRemoveCard undoes
 * it with the exact inverse operation on the same component. The two hooks must stay paired, or
 * the multiplier will not return to its earlier value.
 */
using DalbeVel.MonoBehaviours;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    class NARCISSISM : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A health factor of 1.3 is what the stat list shows as +30% HP.
            statModifiers.health = 1.3f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // GetOrAddComponent creates the component on first use. Dividing by 5 leaves 0.2 of
            // the previous multiplier, the -80% shown. Copies stack, so two copies leave 1/25.
            player.gameObject.GetOrAddComponent<FriendlyBulletsDealtDamageEffect>().multiplier /= 5f;
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Multiplying by 5 undoes exactly one division, so with two copies, removing one goes
            // from 1/25 back to 1/5.
            player.gameObject.GetOrAddComponent<FriendlyBulletsDealtDamageEffect>().multiplier *= 5f;
        }
        protected override string GetTitle()
        {
            return "NARCISSISM";
        }
        protected override string GetDescription()
        {
            return "Be careful: bullets effects still apply";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.Narcissism_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Friendly Fire",
                    amount = "-80%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "HP",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }

        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
