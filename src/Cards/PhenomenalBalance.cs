using ModdingUtils.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class PhenomenalBalance : CustomCard
    {
        internal static CardInfo card = null;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.GetAdditionalData().canBeReassigned = false;
            cardInfo.allowMultiple = true;
            card = cardInfo;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(characterStats).balancePickStacks += 1;
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(BalancePick(player)); return new List<object>().GetEnumerator(); });
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }
        protected override string GetTitle()
        {
            return "Phenomenal Balance";
        }
        protected override string GetDescription()
        {
            return "Pick a <color=#E8D27A>Balance</color> card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.PhenomenalBalance_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
        public override string GetModName()
        {
            return "GARRALOR";
        }
        public static IEnumerator BalancePick(Player player)
        {
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            if (CardChoice.instance.pickrID == player.playerID)
            {
                List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
                if (blacklist.Contains(DalbeVel.BalanceCard))
                {
                    blacklist.Add(DalbeVel.NonBalanceCard);
                    blacklist.Remove(DalbeVel.BalanceCard);
                }
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, (gm) => EndBalancePick(player));
            }
            else
            {
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(BalancePick(player)); return new List<object>().GetEnumerator(); });
            }
        }
        public static IEnumerator EndBalancePick(Player player)
        {
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (!blacklist.Contains(DalbeVel.BalanceCard))
            {
                blacklist.Add(DalbeVel.BalanceCard);
                blacklist.Remove(DalbeVel.NonBalanceCard);
            }
            yield break;
        }
        internal static IEnumerator ExtraPicks()
        {
            Player[] players = PlayerManager.instance.players.ToArray();
            for (int index = 0; index < players.Length; index++)
            {
                Player player = players[index];
                while (global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).balancePickStacks > 0)
                {
                    global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).balancePickStacks -= 1;
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
                    int playerIndex = Enumerable.Range(0, PlayerManager.instance.players.Count).Where(i => PlayerManager.instance.players[i].playerID == player.playerID).First();
                    CardChoiceVisuals.instance.Show(playerIndex, true);
                    yield return CardChoice.instance.DoPick(1, player.playerID, PickerType.Player);
                    yield return new WaitForSecondsRealtime(0.1f);
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
            yield break;
        }
    }
}
