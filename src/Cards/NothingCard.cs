using System.Collections;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class NothingCard : CustomCard
    {
        public const string CardName = "Nothing";

        private static bool hooksRegistered;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            if (!hooksRegistered)
            {
                // NothingMono is destroyed at every PointEnd; put it back on each player whose Nothings still count down.
                GameModeManager.AddHook(GameModeHooks.HookBattleStart, ReattachNothingMonos);
                hooksRegistered = true;
            }
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            EnsureMono(player);
            // Count once the card list holds the new Nothing.
            Unbound.Instance.ExecuteAfterFrames(1, () => RegisterNewNothing(player, true));
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            EnsureMono(player);
            Unbound.Instance.ExecuteAfterFrames(1, () => RegisterNewNothing(player, false));
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            // A transformation removes the Nothing itself and has already dropped its timer.
            if (NothingTimerManager.IsInReplaceOperation(player)) return;

            NothingTimerManager.RemoveOldestTimer(player);
        }

        private static void RegisterNewNothing(Player player, bool isNewPick)
        {
            if (player == null || NothingTimerManager.IsInReplaceOperation(player)) return;

            int count = CardCheck.Amount(player, CardName);
            if (!NothingTimerManager.IsNewNothingCard(player, count)) return;

            if (NothingTimerManager.HasItBecomesAll(player))
            {
                if (isNewPick)
                {
                    NothingTimerManager.TransformImmediatelyToAll(player);
                }
                return;
            }

            NothingTimerManager.RegisterTimer(player);
            EnsureMono(player);
        }

        private static void EnsureMono(Player player)
        {
            if (player == null) return;
            player.gameObject.GetOrAddComponent<NothingMono>();
        }

        private static IEnumerator ReattachNothingMonos(IGameModeHandler gm)
        {
            if (PlayerManager.instance?.players == null)
                yield break;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != null && NothingTimerManager.GetTimerCount(player) > 0)
                {
                    EnsureMono(player);
                }
            }
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "It does nothing. Yet.\nAfter 10 minutes it becomes Something.";
        protected override GameObject GetCardArt() => Assets.NothingArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "IS";
    }
}
