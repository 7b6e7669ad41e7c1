/*
 * Defines the Surprise Gift card, which gives the player a random card each time it is added. Only
 * the master client, or an offline game, runs the roll; it then sends the chosen card's name to
 * every client through DuplicateCard.RPCA_GiveCard, so all clients receive the same result. The
 * card itself adds no stats and has no removal effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using ModdingUtils.Extensions;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Utils;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class SurpriseGiftCard : CustomCard
    {
        private const string CardName = "Surprise Gift";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Multiple copies are allowed; each copy runs its own roll.
            cardInfo.allowMultiple = true;
            // Marks the card as not reassignable, so reassigning cards never re-runs the roll.
            cardInfo.GetAdditionalData().canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Rolling on one machine only means every client gets the same random pick instead of
            // each rolling its own.
            if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
            {
                // Runs on Unbound's instance rather than on this card object.
                Unbound.Instance.StartCoroutine(GiveSurpriseCard(player));
            }
        }

        private IEnumerator GiveSurpriseCard(Player player)
        {
            // Waits one frame before building the candidate list.
            yield return null;

            CardCategory[] excluded = new CardCategory[]
            {
                CustomCardCategories.instance.CardCategory("NoRandom"),
            };
            var hidden = ModdingUtils.Utils.Cards.instance.HiddenCards;

            // Any card the player could be offered right now (class rule and blacklist included), except another gift.
            List<CardInfo> candidates = CardManager.cards.Values
                .Where(c => c != null && c.enabled && c.cardInfo != null)
                .Select(c => c.cardInfo)
                .Where(c => c.cardName != CardName
                         && !hidden.Contains(c)
                         && (c.categories == null || !c.categories.Intersect(excluded).Any())
                         && ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(player, c))
                .ToList();

            // If nothing qualifies, the player receives no card.
            if (candidates.Count == 0)
                yield break;

            // The integer Range excludes its upper bound: with 5 candidates the index is 0 to 4.
            CardInfo picked = candidates[UnityEngine.Random.Range(0, candidates.Count)];

            // Offline, the give method is called directly. Online, it goes out as an RPC, passing
            // the card's object name rather than its title.
            if (PhotonNetwork.OfflineMode)
                DuplicateCard.RPCA_GiveCard(player.playerID, picked.name);
            else
                NetworkingManager.RPC(typeof(DuplicateCard), nameof(DuplicateCard.RPCA_GiveCard),
                    player.playerID, picked.name);
        }

        /// <summary>
        /// Left empty, so removing the gift does not take back the card it gave.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "Receive a <color=#7CFF7A>random card</color>.";
        protected override GameObject GetCardArt() => Assets.SurpriseGiftArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "BELTAVIK";
    }
}
