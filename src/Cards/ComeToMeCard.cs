/*
 * Gives the holder a ComeToMeMono, the component that the card text ties to marking the nearest
 * enemy on block and pulling it in; the card itself only adds and removes that component. Add and
 * reassign both go through EnsureEffect, which attaches the component once and initializes it with
 * the player and the block. Removal destroys the component, and only one copy of the card can be
 * held.
 */
using DalbeVel.MonoBehaviors;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ComeToMeCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A player holds at most one copy, so one component is enough and removal needs no
            // copy count.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player, block);
        }

        /// <summary>
        /// Reassignment also goes through EnsureEffect. A missing component is recreated, and one
        /// that is already present is kept as it is.
        /// </summary>
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player, block);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A null player yields no component, so removal does nothing instead of dereferencing
            // null.
            var effect = player != null ? player.GetComponent<ComeToMeMono>() : null;
            if (effect != null)
            {
                Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player, Block block)
        {
            // Initialize needs both the player and the block. If either is missing, no component
            // is added.
            if (player == null || block == null) return;
            // The existence check stops a repeated add or a reassign from stacking a second
            // component, and Initialize runs only on the freshly added one.
            if (player.GetComponent<ComeToMeMono>() == null)
                player.gameObject.AddComponent<ComeToMeMono>().Initialize(player, block);
        }

        protected override string GetTitle() => "Come To Me";
        protected override string GetDescription() => "Blocking marks the closest enemy within 25m; 2s later it is pulled to you.";
        protected override GameObject GetCardArt() => Assets.ComeToMeArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Pull Range", amount = "25m", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Ability Cooldown", amount = "5s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "DRON";
    }
}
