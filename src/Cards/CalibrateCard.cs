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
    public class CalibrateCard : CustomCard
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
            global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(characterStats).calibrateStacks += 1;
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(CalibratePick(player)); return new List<object>().GetEnumerator(); });
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {

        }
        protected override string GetTitle()
        {
            return "Calibrate";
        }
        protected override string GetDescription()
        {
            return "Pick a <color=#7FD8FF>Calibrate</color> card: set one stat back to its base value.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.CalibrateArt;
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
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
        public static IEnumerator CalibratePick(Player player)
        {
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            if (CardChoice.instance.pickrID == player.playerID)
            {
                List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
                if (blacklist.Contains(DalbeVel.ResetCards))
                {
                    blacklist.Add(DalbeVel.NonResetCards);
                    blacklist.Remove(DalbeVel.ResetCards);
                }
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, (gm) => EndCalibratePick(player));
            }
            else
            {
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(CalibratePick(player)); return new List<object>().GetEnumerator(); });
            }
        }
        public static IEnumerator EndCalibratePick(Player player)
        {
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (!blacklist.Contains(DalbeVel.ResetCards))
            {
                blacklist.Add(DalbeVel.ResetCards);
                blacklist.Remove(DalbeVel.NonResetCards);
            }
            yield break;
        }
        internal static IEnumerator ExtraPicks()
        {
            Player[] players = PlayerManager.instance.players.ToArray();
            for (int index = 0; index < players.Length; index++)
            {
                Player player = players[index];
                while (global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).calibrateStacks > 0)
                {
                    global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).calibrateStacks -= 1;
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
