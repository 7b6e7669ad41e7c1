/*
 * Defines the Bomberman card, which raises gun damage and gives the holder a BombermanMono
 * component. Adding or reassigning the card both go through EnsureEffect, which keeps a single
 * component per player and reinitialises it each time. Removing the card cleans up that component
 * and destroys it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Extensions;

namespace DalbeVel.Cards
{
    internal class BombermanCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Multiple copies may be taken, but the card is excluded from reassignment.
            cardInfo.allowMultiple = true;
            cardInfo.GetAdditionalData().canBeReassigned = false;
            // 1.5 matches the +50% Damage stat shown on the card. The mine limit and cooldown
            // lines in GetStats are display text that this class does not set.
            gun.damage = 1.5f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player, block);
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureEffect(player, block);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            BombermanMono mono = player.gameObject.GetComponent<BombermanMono>();
            if (mono != null)
            {
                // Cleanup runs while the component still exists. Destroy then removes it, so a
                // later EnsureEffect adds a fresh component.
                mono.Cleanup(true);
                Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Bomberman";
        protected override string GetDescription() => "Block drops a mine: arms in 2s, explodes in 2m for your bullet damage. Only you see it after 5s.";
        protected override GameObject GetCardArt() => Assets.BombermanArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                new CardInfoStat { positive = true, stat = "Damage", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Mine Limit", amount = "+3", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Ability Cooldown", amount = "2s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "BELTAVIK";
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        /// <summary>
        /// Repeated calls are safe for the same player: another copy of the card reuses the
        /// existing component and only calls Initialize again with the current block. Returns null
        /// when player is null.
        /// </summary>
        internal static BombermanMono EnsureEffect(Player player, Block block)
        {
            if (player == null) return null;
            BombermanMono mono = player.gameObject.GetComponent<BombermanMono>();
            if (mono == null)
            {
                mono = player.gameObject.AddComponent<BombermanMono>();
            }
            mono.Initialize(player, block);
            return mono;
        }
    }
}
