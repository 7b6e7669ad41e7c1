/*
 * Grants a randomly sized ammo bonus by adding one of seven hidden bonus cards to the player who
 * takes Ammo Drop. OnAddCard goes ahead only on the picking player's own client or offline, rolls
 * a number from 1 to 7, and then either adds the bonus card directly when offline or sends the
 * roll as an RPC. Of the clients that run the RPC, only the master client adds the card, so one
 * roll leads to one card added. GetBonusCard resolves the rolled title against the mod's own
 * hidden list first and the ModdingUtils hidden list second.
 */
using System;
using System.Linq;
using UnityEngine;
using UnboundLib.Cards;
using ModdingUtils.Extensions;
using CardThemeLib;
using RarityLib.Utils;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;

namespace DalbeVel.Cards
{
    public class AmmoDropCard : CustomCard
    {
        /// <summary>
        /// Index n-1 holds the title of the bonus card for a roll of n; these strings must equal
        /// the titles defined in AmmoDropBonusCards.
        /// </summary>
        private static readonly string[] BonusCardNames = new string[]
        {
            "Ammo +1", "Ammo +2", "Ammo +3", "Ammo +4", "Ammo +5", "Ammo +6", "Ammo +7"
        };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        { 
            cardInfo.allowMultiple = true;     
            // Sets the ModdingUtils canBeReassigned flag to false for this card.
            cardInfo.GetAdditionalData().canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Stops when the player list is missing or empty or does not contain this player, so a
            // call made before the player is listed grants nothing.
            if (PlayerManager.instance == null || PlayerManager.instance.players == null || PlayerManager.instance.players.Count == 0 || !PlayerManager.instance.players.Contains(player))
            {
                return;
            }

            // Only the owning client, or any client in offline mode, continues, so the roll below
            // is made on one machine and then shared through the RPC.
            bool isLocalPlayer = PhotonNetwork.OfflineMode || data.view.IsMine;
            if (!isLocalPlayer)
            {
                return;
            }

            // The int overload of Random.Range excludes its upper bound, so the roll is 1 to 7,
            // which maps to BonusCardNames indices 0 to 6 after subtracting one.
            int ammoBonus = UnityEngine.Random.Range(1, 8);

            if (PhotonNetwork.OfflineMode)
            {
                ApplyBonusCardLocal(player, ammoBonus);
            }
            else
            {
                NetworkingManager.RPC(typeof(AmmoDropCard), nameof(RPC_ApplyBonusCard), player.playerID, ammoBonus);
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        [UnboundRPC]
        public static void RPC_ApplyBonusCard(int playerID, int ammoBonus)
        {

            var targetPlayer = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (targetPlayer == null)
            {
                return;
            }

            // Clients other than the master return here, leaving the master as the only one that
            // calls AddCardToPlayer for an online roll.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            string bonusCardName = BonusCardNames[ammoBonus - 1];
            
            CardInfo bonusCard = GetBonusCard(bonusCardName);
            if (bonusCard == null)
            {
                return;
            }
            global::ModdingUtils.Utils.Cards.instance.AddCardToPlayer(targetPlayer, bonusCard, false, "", 0f, 0f, true);
            global::ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(targetPlayer, bonusCard);
        }

        private static void ApplyBonusCardLocal(Player player, int ammoBonus)
        {
            string bonusCardName = BonusCardNames[ammoBonus - 1];
            CardInfo bonusCard = GetBonusCard(bonusCardName);
            
            if (bonusCard == null)
            {
                return;
            }
            global::ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, bonusCard, false, "", 0f, 0f, true);
            global::ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(player, bonusCard);
        }

        /// <summary>
        /// Searches DalbeVel.hiddenCards by exact name, then ModdingUtils' HiddenCards; when both
        /// miss it returns null and both callers then return without granting anything.
        /// </summary>
        private static CardInfo GetBonusCard(string cardName)
        {
            if (DalbeVel.hiddenCards != null)
            {
                CardInfo hiddenCard = DalbeVel.hiddenCards.Find(c => c.cardName == cardName);
                if (hiddenCard != null)
                {
                    return hiddenCard;
                }
            }

            
            var hiddenCards = global::ModdingUtils.Utils.Cards.instance.HiddenCards;
            foreach (var card in hiddenCards)
            {
                if (card.cardName == cardName)
                {
                    return card;
                }
            }
            return null;
        }

        protected override string GetTitle() => "Ammo Drop";
        protected override string GetDescription() => "Gain a random ammo bonus between 1 and 7.";
        protected override GameObject GetCardArt() => Assets.AmmoDropArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+1 to +7", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "BELTAVIK";
    }
}
