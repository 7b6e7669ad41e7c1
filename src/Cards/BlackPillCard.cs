/*
 * When taken, rolls a coin and gives the player one of two hidden cards, a blessing or a curse.
 * The roll is made only on the client that owns the player, or locally when offline. Online, the
 * result goes out by RPC, and only the master client adds the card, so one roll leads to one added
 * card. The hidden card is found by name, first in the mod's own hidden list and then in
 * ModdingUtils' hidden cards, and is shown in the card bar at the end of the phase.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using ModdingUtils.Extensions;
using Photon.Pun;

namespace DalbeVel.Cards
{
    public class BlackPillCard : CustomCard
    {
        /// <summary>
        /// Random.value lies in [0, 1], so values below 0.5 give the blessing about half the time.
        /// </summary>
        private const float BlessingChance = 0.5f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Marks the card as not reassignable in ModdingUtils' extra card data.
            cardInfo.GetAdditionalData().canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Returns when there is no player list or the player is not in it, so no roll is made
            // for a player outside the match.
            if (PlayerManager.instance == null || PlayerManager.instance.players == null || PlayerManager.instance.players.Count == 0 || !PlayerManager.instance.players.Contains(player))
            {
                return;
            }

            // Only the owner's client rolls; without this check each client would roll its own
            // result and could add its own card.
            bool isLocalPlayer = PhotonNetwork.OfflineMode || data.view.IsMine;
            if (!isLocalPlayer)
            {
                return;
            }

            bool blessing = UnityEngine.Random.value < BlessingChance;

            if (PhotonNetwork.OfflineMode)
            {
                ApplyPillCard(player, blessing);
            }
            else
            {
                // Sends the player's ID together with the rolled result, so every receiver uses
                // the same outcome.
                NetworkingManager.RPC(typeof(BlackPillCard), nameof(RPC_ApplyPillCard), player.playerID, blessing);
            }
        }

        /// <summary>
        /// Nothing is undone here: removing Black Pill leaves in place the blessing or curse card
        /// it added.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        [UnboundRPC]
        public static void RPC_ApplyPillCard(int playerID, bool blessing)
        {
            // An ID that matches no current player ends the call without adding anything.
            var targetPlayer = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (targetPlayer == null)
            {
                return;
            }

            // Each receiver returns here except the master client, which adds the card once for
            // everyone.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            ApplyPillCard(targetPlayer, blessing);
        }

        private static void ApplyPillCard(Player player, bool blessing)
        {
            string cardName = blessing ? BlackPillBlessingCard.CardName : BlackPillCurseCard.CardName;
            CardInfo pillCard = GetPillCard(cardName);
            // If neither list has the card name, nothing is added and the roll has no effect.
            if (pillCard == null)
            {
                return;
            }

            global::ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, pillCard, false, "", 0f, 0f, true);
            global::ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(player, pillCard);
        }

        private static CardInfo GetPillCard(string cardName)
        {
            // The mod's own hidden list is searched first; the first card whose name matches wins,
            // and null comes back if neither list has it.
            if (DalbeVel.hiddenCards != null)
            {
                CardInfo hiddenCard = DalbeVel.hiddenCards.Find(c => c.cardName == cardName);
                if (hiddenCard != null)
                {
                    return hiddenCard;
                }
            }

            foreach (var card in global::ModdingUtils.Utils.Cards.instance.HiddenCards)
            {
                if (card.cardName == cardName)
                {
                    return card;
                }
            }

            return null;
        }

        protected override string GetTitle() => "Black Pill";
        protected override string GetDescription() => "Swallow it: a blessing or a curse, fifty-fifty.";
        protected override GameObject GetCardArt() => Assets.BlackPillArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Blessing", amount = "50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Curse", amount = "50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "IS";
    }
}
