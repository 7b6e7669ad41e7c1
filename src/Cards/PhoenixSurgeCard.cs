/*
 * Defines the Phoenix Surge card, a single-copy card tagged with DalbeVel's PhoenixSurgeCategory.
 * The first time any instance is set up, it registers PhoenixSurgeHandler's hooks; a static flag
 * keeps that from happening again. Taking the card locks it through PhoenixSurgeHelper and
 * attaches one PhoenixSurgeMono to the player. Removing the card has that component clear its
 * temporary respawn and then destroys it. The numbers in the stats and description are display
 * text only; nothing in this class applies them.
 */
using UnityEngine;
using UnboundLib.Cards;
using CardThemeLib;
using DalbeVel.Effects;
using DalbeVel.Patches;

namespace DalbeVel.Cards
{
    public class PhoenixSurgeCard : CustomCard
    {
        /// <summary>
        /// Static, so it is shared by every instance of the card. Once set, it is never reset in
        /// this class, so SetupCard registers the handler hooks at most once per run.
        /// </summary>
        private static bool hooksRegistered;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.categories = new CardCategory[] { DalbeVel.PhoenixSurgeCategory };
            // Only one copy can be held; OnRemoveCard destroys the whole component rather than
            // counting copies.
            cardInfo.allowMultiple = false;

            if (!hooksRegistered)
            {
                PhoenixSurgeHandler.RegisterHooks();
                hooksRegistered = true;
            }
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Taken: keep it from being offered again
            PhoenixSurgeHelper.CheckLockPhoenixSurge(player);

            // Checks for the component first so a second add never attaches a second
            // PhoenixSurgeMono.
            if (player.gameObject.GetComponent<PhoenixSurgeMono>() == null)
            {
                player.gameObject.AddComponent<PhoenixSurgeMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            PhoenixSurgeMono mono = player.gameObject.GetComponent<PhoenixSurgeMono>();
            if (mono != null)
            {
                // Runs before Destroy so the component's own cleanup happens while it is still
                // attached to the player.
                mono.ClearTempRespawn();
                UnityEngine.Object.Destroy(mono);
            }
        }

        protected override string GetTitle() => "Phoenix Surge";
        protected override string GetDescription() => "<b><color=#9966CC><size=50>Requires Kamikaze</size></color></b>\nGain an extra life each round. When it revives you, you explode, hitting enemies within 10m.";
        protected override GameObject GetCardArt() => Assets.PhoenixSurgeArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        /// <summary>
        /// Display only. The "+1" life and the 200 damage are shown on the card but not set here.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                positive = true,
                stat = "Life per round",
                amount = "+1",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Revive Explosion Damage",
                amount = "200",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        /// <summary>
        /// Looks up the theme by the name "Hidden" through CardThemeLib, creating it on first use.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeLib.CardThemeLib.instance.CreateOrGetType("Hidden");
        public override string GetModName() => "BELTAVIK";
    }
}
