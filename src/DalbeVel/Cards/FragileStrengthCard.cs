/*
 * Defines the Fragile Strength card, whose bonuses come from MaxHealthEffect. The card only makes
 * sure one such component exists on the player. That component counts copies of this card by title
 * in the player's current cards, so removing a copy needs no work here.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils;
using CardThemeLib.API;

namespace DalbeVel.Cards
{
    class FragileStrengthCard : CustomCard
    {
        /// <summary>
        /// MaxHealthEffect matches cardName against this constant to count stacks, so the title and
        /// the count stay tied to this one string.
        /// </summary>
        internal const string CardName = "Fragile Strength";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Only one component is attached however many copies are taken; each further copy is
            // counted by name instead.
            if (player.gameObject.GetComponent<MaxHealthEffect>() == null) player.gameObject.AddComponent<MaxHealthEffect>();
        }

        /// <summary>
        /// Nothing to undo here: once no copies remain, MaxHealthEffect counts zero and clears its
        /// modifiers itself.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        protected override string GetTitle()
        {
            return CardName;
        }
        protected override string GetDescription()
        {
            return "Gives you great strength, but if you get hit, it's gone.\nAt full hp:";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.FragileStrengthArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardInfoStat[] GetStats()
        {
            // Display text only; one stack in MaxHealthEffect gives damage and projectile speed
            // x1.75, an attack-speed multiplier of 1/1.5 and max ammo x2.
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+75%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Attack Speed",
                    amount = "+50%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Bullet Speed",
                    amount = "+75%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Ammo",
                    amount = "+100%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
        public override string GetModName()
        {
            return "IS";
        }
    }
}
