/*
 * Gives each enemy of the holder a hidden debuff card when an Aura card is added, and takes the
 * same card back when the Aura is removed; each subclass supplies only titles, text, art and the
 * debuff name. OnAddCard runs on the master client or offline. It picks the plain or (Boss) form
 * by counting the holder's auras with CountAuras and looks the card up in DalbeVel.hiddenCards. It
 * then adds the card to every player on another team and records their IDs and the card in the
 * static givenDebuffs, keyed by Key. OnRemoveCard takes that record out and removes the recorded
 * card from each enemy still listed, so removal undoes exactly what the add gave, and nothing when
 * the add gave nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    /// <summary>
    /// An Aura card (category AuraCards, opened by Dominion): it hands its debuff to each enemy of the holder
    /// as the hidden card of that name from DalbeVel.hiddenCards, the "(Boss)" form when the holder then holds
    /// two or more auras, and takes it back when the aura is removed.
    /// </summary>
    public abstract class AuraCardBase : CustomCard
    {
        // The count of auras at which the stronger (Boss) debuff is given, as ImmunityHelper opens its master category.
        private const int BossAuraCount = 2;

        // For each holder and aura: the enemies that received the debuff and the card each received.
        private static readonly Dictionary<string, List<KeyValuePair<int, CardInfo>>> givenDebuffs =
            new Dictionary<string, List<KeyValuePair<int, CardInfo>>>();

        /// <summary>The title of the hidden debuff card; its Boss form is this title + " (Boss)".</summary>
        protected abstract string DebuffTitle { get; }

        /// <summary>
        /// allowMultiple is false; with two copies on one holder, the second OnAddCard would
        /// overwrite the first copy's record under the same Key.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Assigns a new array, so the card is in AuraCards alone and any category set earlier
            // is dropped; CountAuras counts other held cards by this category.
            cardInfo.categories = new CardCategory[] { DalbeVel.AuraCards };
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Only the master client, or an offline game, hands debuffs out and fills
            // givenDebuffs; every other client returns here and so also finds no record on
            // removal.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // With no player list or no holder there is nothing to give, and no record is made.
            if (PlayerManager.instance == null || player == null)
            {
                return;
            }

            // Example: the holder already has Aura: Weakening and adds Aura: Cold Water;
            // CountAuras gives 1 + 1 = 2, which meets BossAuraCount, so the title is "Cold Water
            // (Boss)"; as a first aura it would be "Cold Water". The form is chosen only from the
            // auras held at this call.
            string debuffTitle = CountAuras(player) >= BossAuraCount ? DebuffTitle + " (Boss)" : DebuffTitle;
            // Null when no hidden card has this exact name; the add then returns before any record
            // is made, so OnRemoveCard does nothing for this aura.
            CardInfo debuff = GetDebuffCard(debuffTitle);
            if (debuff == null)
            {
                return;
            }

            List<KeyValuePair<int, CardInfo>> given = new List<KeyValuePair<int, CardInfo>>();
            // ToArray walks a copy of the player list, so changes to the list while cards are
            // added do not disturb the loop.
            foreach (Player enemy in PlayerManager.instance.players.ToArray())
            {
                // Skips null entries and everyone on the holder's team, the holder included; with
                // no enemies the record is an empty list.
                if (enemy == null || enemy.teamID == player.teamID)
                {
                    continue;
                }
                global::ModdingUtils.Utils.Cards.instance.AddCardToPlayer(enemy, debuff, false, "", 0f, 0f, true);
                global::ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(enemy, debuff);
                // Stores the playerID rather than the Player, together with the card actually
                // given, so removal can find the enemy again and take back that same form.
                given.Add(new KeyValuePair<int, CardInfo>(enemy.playerID, debuff));
            }
            // Replaces any record already held under this key.
            givenDebuffs[Key(player)] = given;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (PlayerManager.instance == null || player == null)
            {
                return;
            }

            string key = Key(player);
            // No record exists when the add returned early, and then there is nothing to take
            // back.
            if (!givenDebuffs.TryGetValue(key, out List<KeyValuePair<int, CardInfo>> given))
            {
                return;
            }
            // The record is dropped before the loop, so a repeated removal for the same holder and
            // aura stops at the lookup above instead of removing cards twice.
            givenDebuffs.Remove(key);

            foreach (KeyValuePair<int, CardInfo> entry in given)
            {
                // Looked up again by ID; an enemy no longer in the list is skipped, and its entry
                // is lost with the dropped record.
                Player enemy = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == entry.Key);
                if (enemy == null)
                {
                    continue;
                }
                // Removes entry.Value, the card given at add time, so a plain debuff is taken back
                // as plain and a Boss one as Boss, whatever the holder's aura count is now.
                global::ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(enemy, entry.Value, global::ModdingUtils.Utils.Cards.SelectionType.Newest, true);
            }
        }

        /// <summary>
        /// The auras the player holds once this one is added: this card is counted once, whether or not it is already in currentCards.
        /// </summary>
        private int CountAuras(Player player)
        {
            // This card counts as the first aura.
            int count = 1;
            // Without card data the count stays 1, which gives the plain debuff.
            if (player.data == null || player.data.currentCards == null)
            {
                return count;
            }
            // Example: currentCards holds Aura: Weakening, Aura: Slow Step and this Aura: Cold
            // Water; Cold Water matches the title and is skipped, the other two add 1 each, and
            // the result is 3.
            string title = GetTitle();
            foreach (CardInfo card in player.data.currentCards)
            {
                // Null cards and cards without categories are not counted.
                if (card == null || card.categories == null || card.cardName == title)
                {
                    continue;
                }
                if (card.categories.Contains(DalbeVel.AuraCards))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Example: a holder with playerID 3 and Aura: Cold Water gives "3/Aura: Cold Water", so
        /// each aura of a holder has its own record.
        /// </summary>
        private string Key(Player player)
        {
            return player.playerID + "/" + GetTitle();
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on cardName; List.Find returns the first match, and
        /// the result is null when hiddenCards is null or nothing matches.
        /// </summary>
        private static CardInfo GetDebuffCard(string cardName)
        {
            if (DalbeVel.hiddenCards != null)
            {
                CardInfo hiddenCard = DalbeVel.hiddenCards.Find(c => c != null && c.cardName == cardName);
                if (hiddenCard != null)
                {
                    return hiddenCard;
                }
            }
            return null;
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    /// <summary>
    /// The percentages in a subclass's description and stats are display text only; nothing in
    /// these classes applies them.
    /// </summary>
    public class AuraWeakeningCard : AuraCardBase
    {
        /// <summary>
        /// Must equal the cardName of a hidden card, and DebuffTitle + " (Boss)" must name the
        /// strong form; a name with no match makes the aura give nothing in that case.
        /// </summary>
        protected override string DebuffTitle => "Weakened";
        protected override string GetTitle() => "Aura: Weakening";
        protected override string GetDescription() => "Enemies are <color=#B266FF>Weakened</color>: they receive 30% less healing, 50% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraWeakening_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Healing", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraSoftRicochetCard : AuraCardBase
    {
        protected override string DebuffTitle => "Soft Ricochet";
        protected override string GetTitle() => "Aura: Soft Ricochet";
        protected override string GetDescription() => "Enemies' bullets lose 30% damage on each bounce, 50% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraSoftRicochet_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Damage per Bounce", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraColdWaterCard : AuraCardBase
    {
        protected override string DebuffTitle => "Cold Water";
        protected override string GetTitle() => "Aura: Cold Water";
        protected override string GetDescription() => "Enemies' bullets fly 20% slower, 35% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraColdWater_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Bullet Speed", amount = "-20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraHeavyHandsCard : AuraCardBase
    {
        protected override string DebuffTitle => "Heavy Hands";
        protected override string GetTitle() => "Aura: Heavy Hands";
        protected override string GetDescription() => "Enemies shoot 25% slower, 50% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraHeavyHands_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Attack Speed", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraOverheatedCard : AuraCardBase
    {
        protected override string DebuffTitle => "Overheated";
        protected override string GetTitle() => "Aura: Overheated";
        protected override string GetDescription() => "Enemies reload 30% slower, 60% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraOverheated_Art;
        /// <summary>
        /// positive is true even with +30% reload time: the stat describes enemies, so a higher
        /// value counts in the holder's favour.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Reload Time", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraDeathSentenceCard : AuraCardBase
    {
        protected override string DebuffTitle => "Death Sentence";
        protected override string GetTitle() => "Aura: Death Sentence";
        protected override string GetDescription() => "Enemies have 15% less health, 30% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraDeathSentence_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Health", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraBrokenBurstCard : AuraCardBase
    {
        protected override string DebuffTitle => "Broken Burst";
        protected override string GetTitle() => "Aura: Broken Burst";
        protected override string GetDescription() => "Enemies' guns hold 1 bullet less, 2 if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraBrokenBurst_Art;
        /// <summary>
        /// This stat is a flat bullet count, "-1", rather than a percentage.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Ammo", amount = "-1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraBloodRotCard : AuraCardBase
    {
        protected override string DebuffTitle => "Blood Rot";
        protected override string GetTitle() => "Aura: Blood Rot";
        protected override string GetDescription() => "Damage enemies deal drains 15% of it from their own health, 30% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraBloodRot_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Lifesteal", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    public class AuraSlowStepCard : AuraCardBase
    {
        protected override string DebuffTitle => "Slow Step";
        protected override string GetTitle() => "Aura: Slow Step";
        protected override string GetDescription() => "Enemies move 15% slower, 30% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraSlowSleep_Art;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Movement Speed", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "GARRALOR";
    }

    /// <summary>
    /// Follows the same pattern as the other auras; only its GetModName string differs from theirs.
    /// </summary>
    public class AuraSuppressionCard : AuraCardBase
    {
        protected override string DebuffTitle => "Suppression";
        protected override string GetTitle() => "Aura: Suppression";
        protected override string GetDescription() => "Enemies' blocks recharge 25% slower, 50% if you already hold another Aura.";
        protected override GameObject GetCardArt() => Assets.AuraSuppressionArt;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Enemy Block Cooldown", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        public override string GetModName() => "BELTAVIK";
    }
}
