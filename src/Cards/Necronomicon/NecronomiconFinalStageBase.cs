/*
 * Holds the shared base for the five final-stage Necronomicon cards. SetupCard places the card in
 * the NecroCard3 category, gives it one extra respawn and then calls the subclass's
 * ApplyStageStats for its own stat change. Picking the card attaches a single NecronomiconMono to
 * the player, and removing it tears that component down. Subclasses supply only a title, one stat
 * line and ApplyStageStats; the description, art, rarity, theme and the two shared stat lines come
 * from here.
 */
using RarityLib.Utils;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// The last Necronomicon stage: an extra life, and NecronomiconMono, which wakes the demon once the
    /// respawns are spent.
    /// </summary>
    public abstract class NecronomiconFinalStageBase : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // NecroCard3 is the category that NecronomiconSecondStageBase.NecroCardsPick takes off
            // the blacklist during the owner's next pick. That is how these cards can come up
            // after a second-stage card.
            cardInfo.categories = new CardCategory[] { DalbeVel.NecroCard3 };
            // The respawn set here is what the +1 Extra Life stat line describes. ApplyStageStats
            // runs afterwards, and none of the five subclasses touches respawns.
            statModifiers.respawns = 1;
            ApplyStageStats(gun, statModifiers, block);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player.gameObject.GetComponent<NecronomiconMono>() == null)
            {
                player.gameObject.AddComponent<NecronomiconMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            NecronomiconMono mono = player.gameObject.GetComponent<NecronomiconMono>();
            if (mono != null)
            {
                // The teardown uses NecronomiconMono's own Destroy method, not Object.Destroy on
                // the component.
                mono.Destroy();
            }
        }

        protected abstract void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block);
        protected abstract string Title { get; }
        protected abstract CardInfoStat StageStat { get; }

        protected override string GetTitle() => Title;
        protected override string GetDescription() => "When your last life is spent, the <b><color=#7b1a9e>demon</b></color> rises: double damage and bullet speed, faster fire and endless blocks for 3 seconds.";
        protected override GameObject GetCardArt() => Assets.Necro3CardArt;
        /// <summary>
        /// The rarity is looked up in RarityLib by the name NecroCards, the same rarity the
        /// second-stage cards use.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => RarityUtils.GetRarity("NecroCards");
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                StageStat,
                new CardInfoStat
                {
                    positive = true,
                    stat = "Extra Life",
                    amount = "+1",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "<b><color=#7b1a9e>Transforming</b></color>",
                    amount = "Complete",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "GARRALOR";

        /// <summary>
        /// Builds a positive stat line with no simple amount; subclasses use it to produce
        /// StageStat.
        /// </summary>
        protected static CardInfoStat Positive(string stat, string amount) => new CardInfoStat { positive = true, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
    }
}
