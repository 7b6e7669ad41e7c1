/*
 * Defines a single-copy card that cuts health to 60% and attaches a VeilbornMono to its holder.
 * The first SetupCard call registers VeilbornHandler's hooks, guarded by a static flag. Adding or
 * reassigning the card makes sure one component exists. Removing it first takes back any temporary
 * respawn through ClearPointState and then destroys the component.
 */
using DalbeVel.Effects;
using DalbeVel.Patches;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils.Extensions;

namespace DalbeVel.Cards
{
    public class VeilbornCard : CustomCard
    {
        private static bool hooksRegistered;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.GetAdditionalData().canBeReassigned = false;

            // The 0.6 multiplier is the -40% health listed in GetStats.
            statModifiers.health = 0.6f;
            
            // The flag is static, so the hooks are registered once for the whole process, however
            // many times SetupCard runs.
            if (!hooksRegistered)
            {
                VeilbornHandler.RegisterHooks();
                hooksRegistered = true;
            }
        }
        
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            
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
            var effect = player != null ? player.GetComponent<VeilbornMono>() : null;
            if (effect != null)
            {
                // ClearPointState runs first so that a held temporary respawn is subtracted from
                // the player's stats, which would otherwise keep the extra counts after the
                // component is gone.
                effect.ClearPointState();
                Object.Destroy(effect);
            }
        }

        private static void EnsureEffect(Player player)
        {
            if (player == null) return;
            // The check means repeated add or reassign calls never stack a second component.
            if (player.GetComponent<VeilbornMono>() == null)
                player.gameObject.AddComponent<VeilbornMono>();
        }

        protected override string GetTitle() => "Veilborn";
        
        protected override string GetDescription() =>
            "1v1: 50% chance for a revive.\n3+ players: revive only if you die first.";
        
        protected override GameObject GetCardArt() => Assets.VeilbornArt;
        
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        
        protected override CardInfoStat[] GetStats() =>
        [
            new()
            {
                positive = false,
                stat = "Health",
                amount = "-40%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        ];
        
        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.EvilPurple;

        public override string GetModName() => "BELTAVIK";
    }
}
