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
    public class DominionCard : CustomCard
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
            global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(characterStats).dominionPickStacks += 1;
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(DominionPick(player)); return new List<object>().GetEnumerator(); });
            if (player.gameObject.GetComponent<DominionMono>() == null)
            {
                player.gameObject.AddComponent<DominionMono>();
            }
        }
        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Given back after another card's removal: no extra pick, but the mono stays with the card.
            if (player.gameObject.GetComponent<DominionMono>() == null)
            {
                player.gameObject.AddComponent<DominionMono>();
            }
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The card being removed still counts here: destroy the mono with the last copy only.
            if (CardCheck.Amount(player, GetTitle()) > 1)
            {
                return;
            }
            DominionMono mono = player.gameObject.GetComponent<DominionMono>();
            if (mono != null)
            {
                Object.Destroy(mono);
            }
        }
        protected override string GetTitle()
        {
            return "Dominion";
        }
        protected override string GetDescription()
        {
            return "Pick an <color=#B266FF>Aura</color> card.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.Dominion_Art;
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
                    stat = "Min Block Cooldown",
                    amount = "1.5s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        public override string GetModName()
        {
            return "GARRALOR";
        }
        public static IEnumerator DominionPick(Player player)
        {
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            if (CardChoice.instance.pickrID == player.playerID)
            {
                List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
                if (blacklist.Contains(DalbeVel.AuraCards))
                {
                    blacklist.Add(DalbeVel.NonAuraCards);
                    blacklist.Remove(DalbeVel.AuraCards);
                }
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, (gm) => EndDominionPick(player));
            }
            else
            {
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(DominionPick(player)); return new List<object>().GetEnumerator(); });
            }
        }
        public static IEnumerator EndDominionPick(Player player)
        {
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (!blacklist.Contains(DalbeVel.AuraCards))
            {
                blacklist.Add(DalbeVel.AuraCards);
                blacklist.Remove(DalbeVel.NonAuraCards);
            }
            yield break;
        }
        internal static IEnumerator ExtraPicks()
        {
            Player[] players = PlayerManager.instance.players.ToArray();
            for (int index = 0; index < players.Length; index++)
            {
                Player player = players[index];
                while (global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).dominionPickStacks > 0)
                {
                    global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).dominionPickStacks -= 1;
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
