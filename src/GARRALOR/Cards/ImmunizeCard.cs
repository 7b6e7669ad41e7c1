using DalbeVel.Effects;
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
    public class ImmunizeCard : CustomCard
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
            player.gameObject.GetOrAddComponent<ImmunizeMono>();
            global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(characterStats).immunizePickStacks += 1;
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(ImmunizePick(player)); return new List<object>().GetEnumerator(); });
        }
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.GetOrAddComponent<ImmunizeMono>();
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ImmunizeMono mono = player.gameObject.GetComponent<ImmunizeMono>();
            if (mono != null)
            {
                GameObject.Destroy(mono);
            }
        }
        protected override string GetTitle()
        {
            return "Immunize";
        }
        protected override string GetDescription()
        {
            return "Pick an <color=green>Immunity</color> card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.Immunize_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = false,
                    stat = "Block Cooldown",
                    amount = "At least 1.5s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
        public static IEnumerator ImmunizePick(Player player)
        {
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            if (CardChoice.instance.pickrID == player.playerID)
            {
                List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
                if (blacklist.Contains(DalbeVel.ImmunityCards))
                {
                    blacklist.Add(DalbeVel.NonImmunityCards);
                    blacklist.Remove(DalbeVel.ImmunityCards);
                }
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, (gm) => EndImmunizePick(player));
            }
            else
            {
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(ImmunizePick(player)); return new List<object>().GetEnumerator(); });
            }
        }
        public static IEnumerator EndImmunizePick(Player player)
        {
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (!blacklist.Contains(DalbeVel.ImmunityCards))
            {
                blacklist.Add(DalbeVel.ImmunityCards);
                blacklist.Remove(DalbeVel.NonImmunityCards);
            }
            yield break;
        }
        internal static IEnumerator ExtraPicks()
        {
            Player[] players = PlayerManager.instance.players.ToArray();
            for (int index = 0; index < players.Length; index++)
            {
                Player player = players[index];
                while (global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).immunizePickStacks > 0)
                {
                    global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).immunizePickStacks -= 1;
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
