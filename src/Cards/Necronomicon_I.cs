/*
 * Defines a single-copy card that lowers health by 15% and, on pickup, makes the owner's next own
 * card pick draw from a different set of categories. OnAddCard schedules NecroCardsPick for the
 * next pick phase. That coroutine waits until picking starts, then acts on whoever is picking. If
 * it is the owner, it swaps the owner's blacklisted categories and schedules EndNecroCardsPick for
 * the end of that pick. If it is someone else, it reschedules itself for the following pick phase.
 * The category lists live in the player's stat additional data.
 */
using DalbeVel.MonoBehaviours;
using RarityLib.Utils;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using ModdingUtils.Extensions;
using System.Collections;

namespace DalbeVel.Cards {
    class Necronomicon_I : CustomCard {

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) {
            // Marks the card as not allowing multiple copies.
            cardInfo.allowMultiple = false;
            // A health factor of 0.85 is what the stat list shows as -15%.
            statModifiers.health = 0.85f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) {
            // The hook fires once and returns an empty enumerator, so the hook itself finishes
            // immediately; the actual waiting happens in the coroutine started on the mod's
            // instance.
            GameModeManager.AddOnceHook("PlayerPickStart", gm => {
                DalbeVel.instance.StartCoroutine(NecroCardsPick(player));
                return new System.Collections.Generic.List<object>().GetEnumerator();
            });
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) {

        }

        protected override string GetTitle() {
            return "Necronomicon";
        }
        protected override string GetDescription() {
            return "Will you risk taking the side of <b><color=#7b1a9e>true evil</b></color>?";
        }
        protected override GameObject GetCardArt() {
            return Assets.NecroCardArt;
        }
        /// <summary>
        /// The rarity is looked up by name through RarityLib instead of being one of the built-in
        /// rarities.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => RarityUtils.GetRarity("NecroCards");
        protected override CardInfoStat[] GetStats() {
            return new CardInfoStat[] {
                    new CardInfoStat {
                        positive = false,
                        stat = "Health",
                        amount = "-15%",
                        simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                    },
                    new CardInfoStat {
                        positive = true,
                        stat = "<b><color=#7b1a9e>Transforming</b></color>",
                        amount = "Start",
                        simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                    },
                };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }

        public override string GetModName() {
            return "GARRALOR";
        }

        public static IEnumerator NecroCardsPick(Player player) {
            // Polls once per frame until the card choice reports that picking is in progress, so
            // that pickrID below names the player now choosing.
            while (!CardChoice.instance.IsPicking) {
                yield return null;
            }
            // Only the owner's own pick is altered. NonNecroCard is blacklisted and NecroCard2 is
            // allowed, so the cards offered come from the other pool.
            if (CardChoice.instance.pickrID == player.playerID) {
                player.data.stats.GetAdditionalData().blacklistedCategories.Add(DalbeVel.NonNecroCard);
                player.data.stats.GetAdditionalData().blacklistedCategories.Remove(DalbeVel.NecroCard2);

                // The revert is tied to the end of this same pick phase.
                GameModeManager.AddOnceHook("PlayerPickEnd", gm => EndNecroCardsPick(player));
            } else {
                // Another player is picking, so the check moves to the next pick phase; this
                // repeats until the owner picks.
                GameModeManager.AddOnceHook("PlayerPickStart", gm => {
                    DalbeVel.instance.StartCoroutine(NecroCardsPick(player));
                    return new System.Collections.Generic.List<object>().GetEnumerator();
                });
            }
        }
        public static IEnumerator EndNecroCardsPick(Player player) {
            // Restores the usual lists by blacklisting NecroCard2 again and allowing NonNecroCard.
            // If NecroCard2 is already blacklisted at pick end, neither list is touched.
            if (!player.data.stats.GetAdditionalData().blacklistedCategories.Contains(DalbeVel.NecroCard2)) {
                player.data.stats.GetAdditionalData().blacklistedCategories.Add(DalbeVel.NecroCard2);
                player.data.stats.GetAdditionalData().blacklistedCategories.Remove(DalbeVel.NonNecroCard);
                yield break;
            }
            yield break;
        }
    }
}
