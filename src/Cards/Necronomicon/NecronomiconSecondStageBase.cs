/*
 * Holds the shared base for the five second-stage Necronomicon cards and the pick logic that
 * follows them. Picking one registers a one-shot PlayerPickStart hook, and that hook starts
 * NecroCardsPick. NecroCardsPick waits until a pick is in progress. If this player is picking, it
 * blacklists NonNecroCard, un-blacklists NecroCard3 and registers a PlayerPickEnd hook that swaps
 * both back. If someone else is picking, the coroutine re-registers itself for the next pick
 * start, so the swap waits for the owner's own pick.
 */
using ModdingUtils.Extensions;
using RarityLib.Utils;
using System.Collections;
using System.Collections.Generic;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// The second Necronomicon stage: offered only on the pick after Necronomicon, it opens the third stage
    /// for the next pick as Necronomicon_I opens this one.
    /// </summary>
    public abstract class NecronomiconSecondStageBase : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.GetAdditionalData().canBeReassigned = false;
            cardInfo.allowMultiple = false;
            cardInfo.categories = new CardCategory[] { DalbeVel.NecroCard2 };
            ApplyStageStats(gun, statModifiers, block);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The hook fires only once, at the next pick start. It launches the coroutine on the
            // mod instance and returns an empty enumerator, because the hook itself has nothing to
            // wait for.
            GameModeManager.AddOnceHook("PlayerPickStart", gm =>
            {
                DalbeVel.instance.StartCoroutine(NecroCardsPick(player));
                return new List<object>().GetEnumerator();
            });
        }

        /// <summary>
        /// Nothing is undone on removal, so a hook that is already registered still runs.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }

        protected abstract void ApplyStageStats(Gun gun, CharacterStatModifiers statModifiers, Block block);
        protected abstract string Title { get; }
        protected abstract CardInfoStat StageStat { get; }

        protected override string GetTitle() => Title;
        protected override string GetDescription() => "The book whispers back. Keep reading.";
        protected override GameObject GetCardArt() => Assets.Necro2CardArt;
        protected override CardInfo.Rarity GetRarity() => RarityUtils.GetRarity("NecroCards");
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                StageStat,
                new CardInfoStat
                {
                    positive = true,
                    stat = "<b><color=#7b1a9e>Transforming</b></color>",
                    amount = "Continue",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "GARRALOR";

        protected static CardInfoStat Positive(string stat, string amount) => new CardInfoStat { positive = true, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };

        public static IEnumerator NecroCardsPick(Player player)
        {
            // Polls one frame at a time until CardChoice reports a pick in progress, so that
            // pickrID below names the current picker.
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            // The blacklists are on this player's stats, so they are swapped only when this player
            // is the one picking. Otherwise the check repeats at the next PlayerPickStart.
            if (CardChoice.instance.pickrID == player.playerID)
            {
                player.data.stats.GetAdditionalData().blacklistedCategories.Add(DalbeVel.NonNecroCard);
                player.data.stats.GetAdditionalData().blacklistedCategories.Remove(DalbeVel.NecroCard3);

                // When the pick ends, the swap is reversed; the EndNecroCardsPick coroutine itself
                // serves as the hook's enumerator.
                GameModeManager.AddOnceHook("PlayerPickEnd", gm => EndNecroCardsPick(player));
            }
            else
            {
                GameModeManager.AddOnceHook("PlayerPickStart", gm =>
                {
                    DalbeVel.instance.StartCoroutine(NecroCardsPick(player));
                    return new List<object>().GetEnumerator();
                });
            }
        }

        public static IEnumerator EndNecroCardsPick(Player player)
        {
            // The guard matches the state NecroCardsPick leaves behind, with NecroCard3 not
            // blacklisted. If NecroCard3 is already blacklisted nothing changes, so a repeated
            // call does not remove NonNecroCard a second time.
            if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(DalbeVel.NecroCard3))
            {
                player.data.stats.GetAdditionalData().blacklistedCategories.Add(DalbeVel.NecroCard3);
                player.data.stats.GetAdditionalData().blacklistedCategories.Remove(DalbeVel.NonNecroCard);
            }
            yield break;
        }
    }
}
